/*
 * Panel that lists character stats as StatValue rows under contentTransform and keeps them
 * current. CreateStatValue instantiates a row, registers it with the UIDescriptionStatManager on
 * the same object and sets its text; ClearContents clears the children and that manager's list.
 * UpdateStatValue walks the rows: it fills the two health rows from the shared
 * ICharacterStatProvider and the rest from the stat dictionary plus the run-time power-up bonus,
 * and reports values to the unlock-status provider as collector events. Initialization resolves
 * both dependencies once; repeated calls, including the one from Awake, do nothing after the
 * first.
 */
using System;
using NORDEVEX;
using Collector = NORDEVEX.Collector;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

public class UIStatPanel : MonoBehaviour
{
    [SerializeField] private Transform contentTransform;
    [SerializeField] private StatValue statValuePrefab;
    /// <summary>
    /// loopTime, loopType, durationFlash, flashEase and both colors are passed unchanged to each
    /// matching row's SetFlicker.
    /// </summary>
    [SerializeField] private int loopTime;
    [SerializeField] private LoopType loopType;
    [SerializeField] private float durationFlash = 1f;
    [SerializeField] private Ease flashEase = Ease.Flash;
    [SerializeField] private Color defaultColor;
    [SerializeField] private Color flashColor;

    private UIDescriptionStatManager _manager;
    private IUnlockStatusProvider _unlockStatusProvider;
    private bool _initialized;
    private void Awake()
    {
        Initialization();
    }

    public void ClearContents()
    {
        contentTransform.ClearChildren();
        _manager.CleanStatValues();
    }

    public void CreateStatValue(StructStatValue statValue, object value)
    {
        StatValue _statValue = Instantiate(statValuePrefab, contentTransform);
        // The row gets its key, initial value, ID and the shared manager before it is added to the
        // manager's list and its text is set.
        _statValue.InitStatValue(statValue.key, value, statValue.statID, _manager, statValue.haveOneDescription);
        _manager.AddStatValue(_statValue);
        _statValue.SetText();
    }

    public GameObject CreateSpace(int height)
    {
        // The spacer has no graphic and takes up space only through LayoutElement.minHeight, so
        // the parent's layout places it like a row of that height. It is put on the panel's own
        // layer.
        GameObject gameObject = new GameObject("Spacer", new System.Type[]{
            typeof(RectTransform),
            typeof(CanvasRenderer)})
        {
            layer = base.gameObject.layer
        };
        gameObject.transform.SetParent(this.contentTransform);
        // SetParent keeps the world transform by default, so scale and local position are reset
        // after parenting.
        gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.AddComponent<LayoutElement>().minHeight = (float)height;
        (gameObject.transform as RectTransform).pivot = new Vector2(0f, 1f);
        return gameObject;
    }

    public void UpdateStatValue(CharacterStat _characterStat)
    {
        var stat = CharacterStat.GetListStat(_characterStat);
        var statProvider = VContainer.IObjectResolverExtensions.Resolve<ICharacterStatProvider>(CoreLifetimeScope.SharedContainer);

        foreach (Transform item in contentTransform)
        {
            StatValue statValue = item.GetComponent<StatValue>();

            if (statValue == null)
                continue;

            // Both health rows read from the provider instead of the stat dictionary and emit no
            // collector event.
            if (statValue._ID == "currentHealth")
            {
                statValue.UpdateLimit(statProvider.MaxHealth);
                statValue.UpdateValue(statProvider.Health);
                continue;
            }

            if (statValue._ID == "maxHealth")
            {
                statValue.UpdateValue(statProvider.MaxHealth);
                continue;
            }

            if (stat.TryGetValue(statValue._ID, out var rawValue))
            {
                // Example: if RetrieveFloatValue gives 12.6 and the run-time bonus is 2, the row
                // shows 14.6 and the collector event carries 14.
                float num = RetrieveFloatValue(rawValue, statValue.PowerUpStatID, statProvider)
                            + statProvider.GetBonusPowerUpRunTime(statValue.PowerUpStatID, true);
                statValue.UpdateValue(num);

                // Only stats that map to a collector event type report one.
                if (Powerup.StatIDToCollectorEventType(statValue.PowerUpStatID, out var collectorEventType))
                    _unlockStatusProvider.ProcessEvent(new Collector.CollectorEvent
                    {
                        eventType = collectorEventType,
                        value = Mathf.FloorToInt(num)
                    });
            }
        }

        // Pierce chance is reported from the character stat on every call, whether or not a row
        // shows it.
        _unlockStatusProvider.ProcessEvent(new Collector.CollectorEvent
        {
            eventType = Collector.CollectorEventType.PierceChance,
            value = Mathf.FloorToInt(_characterStat.pierce)
        });
    }

    /// <summary>
    /// Converts the raw stat to float. An Empty ID returns that value unchanged, and Armor adds the
    /// dynamic armor term to the resolved value. Any exception, such as a value Convert.ToSingle
    /// cannot convert, yields 0.
    /// </summary>
    private float RetrieveFloatValue(object value, PowerUpStatID powerUpStatID, ICharacterStatProvider statProvider)
    {
        try
        {
            float obj = Convert.ToSingle(value);
            if (powerUpStatID == PowerUpStatID.Empty) return obj;
            return powerUpStatID == PowerUpStatID.Armor
                ? statProvider.ResolveDynamic(obj, powerUpStatID) + statProvider.ResolveDynamicArmor()
                : statProvider.ResolveDynamic(obj, powerUpStatID);
        }
        catch (Exception)
        {
            return 0f;
        }
    }

    /// <summary>
    /// Unlike UpdateStatValue, this floors both health figures before they are shown.
    /// </summary>
    public void UpdateCurrentHealth()
    {
        var statProvider = VContainer.IObjectResolverExtensions.Resolve<ICharacterStatProvider>(CoreLifetimeScope.SharedContainer);
        foreach (Transform item in contentTransform)
        {
            StatValue statValue = item.GetComponent<StatValue>();

            if (statValue != null && statValue._ID == "currentHealth")
            {
                statValue.UpdateLimit(Mathf.Floor(statProvider.MaxHealth));
                statValue.UpdateValue(Mathf.Floor(statProvider.Health));
            }
        }
    }

    public void UpdateMaxHealth()
    {
        var statProvider = VContainer.IObjectResolverExtensions.Resolve<ICharacterStatProvider>(CoreLifetimeScope.SharedContainer);
        foreach (Transform item in contentTransform)
        {
            StatValue statValue = item.GetComponent<StatValue>();

            if (statValue != null && statValue._ID == "maxHealth")
            {
                // The limit here is the character data's base max health, not the current maximum
                // used for the currentHealth row.
                statValue.UpdateLimit(statProvider.CharacterData.stat.maxHealthBase);
                statValue.UpdateValue(statProvider.MaxHealth);
            }
        }
    }

    public void SetStatFlicker(string id)
    {
        // Every row with the given ID flickers; if none matches, nothing happens.
        foreach (Transform item in contentTransform)
        {
            StatValue statValue = item.GetComponent<StatValue>();

            if (statValue != null && statValue._ID == id)
            {
                statValue.SetFlicker(durationFlash, loopTime, loopType, flashEase, defaultColor, flashColor);
            }
        }
    }
    public void Initialization()
    {
        if (_initialized) return;
        _initialized = true;

        _manager = GetComponent<UIDescriptionStatManager>();
        _unlockStatusProvider = VContainer.IObjectResolverExtensions.Resolve<IUnlockStatusProvider>(CoreLifetimeScope.SharedContainer);
    }
}
