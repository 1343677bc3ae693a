// Stand-in for DamageNumbersPro.DamageNumber: a popup number prefab; CreateNew spawns a copy showing the number, which removes itself after its lifetime.
using UnityEngine;

namespace DamageNumbersPro
{
    public class DamageNumber : MonoBehaviour
    {
        public float number;

        [SerializeField] private float lifetime = 2f;

        /// <summary>Spawns a copy of this prefab at the position, showing the number.</summary>
        public DamageNumber CreateNew(float newNumber, Vector3 newPosition)
        {
            var copy = Instantiate(this, newPosition, Quaternion.identity);
            copy.number = newNumber;
            Destroy(copy.gameObject, lifetime);
            return copy;
        }
    }
}
