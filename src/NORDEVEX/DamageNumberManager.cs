/*
 * Spawns floating combat text through DamageNumbersPro prefabs. Damage and life-leech amounts
 * share one prefab and are rounded to whole numbers. Miss, dodge and retaliate use their own
 * fixed-text prefabs. The two numeric kinds differ only in the colour applied to the configured
 * TMP_Text array just before spawning, so each call must set that colour again. The first instance
 * to wake is exposed as a singleton.
 */
using DamageNumbersPro;
using TMPro;
using UnityEngine;

namespace NORDEVEX
{ 
    /// <summary>
    /// This manager is responsible for spawning damage number and pool the damage number 
    /// for better performance
    /// </summary>
    public class DamageNumberManager : MonoBehaviour
    {
        private static DamageNumberManager _Instance;
        public static DamageNumberManager Instance => _Instance;

        public Transform rootTransform;
        public DamageNumber defaultDamageNumber;
        public DamageNumber missTextNumber;
        public DamageNumber dodgeTextNumber;
        public DamageNumber retaliateTextNumber;
        [SerializeField] private Color colorDamage;
        [SerializeField] private Color colorLifeLeech;
        [SerializeField] private TMP_Text[] textsNumber;

        private void Awake()
        {
            if (_Instance == null)
            {
                _Instance = this;
            }
        }

        private void Start()
        {
            rootTransform.gameObject.SetActive(false);
        }

        public void SpawnDamage(float number, Vector3 position)
        {
            // The colour is reapplied on every call because SpawnLifeLeech recolours the same text
            // objects.
            for (int i = 0; i < textsNumber.Length; i++)
            {
                textsNumber[i].color = colorDamage;
            }

            // Mathf.RoundToInt rounds halves to the even integer, so 12.5 shows 12 and 13.5 shows
            // 14.
            defaultDamageNumber.CreateNew(Mathf.RoundToInt(number), position);
        }

        public void SpawnLifeLeech(float number, Vector3 position)
        {
            for (int i = 0; i < textsNumber.Length; i++)
            {
                textsNumber[i].color = colorLifeLeech;
            }
            defaultDamageNumber.CreateNew(Mathf.RoundToInt(number), position);
        }

        public void SpawnMissText(Vector3 position)
        {
            // These prefabs show fixed text, so 0 is passed only to fill the number argument.
            missTextNumber.CreateNew(0, position);
        }

        public void SpawnDodgeText(Vector3 position)
        {
            dodgeTextNumber.CreateNew(0, position);
        }

        public void SpawnRetaliateText(Vector3 position)
        {
            retaliateTextNumber.CreateNew(0, position);
        }

    }
}
