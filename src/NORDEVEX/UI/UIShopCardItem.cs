/*
 * Shows one shop item as a card: SetItem stores an InstancedItem, fills the name, price, tier
 * label and shape grid, then sizes the card to its vertical layout's preferred height. Start wires
 * the confirm button to HandleClick and resolves the inventory manager. A click then raises
 * OnPurchase with the stored item unless the inventory is in its Battle state. ShowTooltip hands
 * BuildTooltip to a tooltip controller; BuildTooltip writes the title, tags, weapon or shield
 * stats, powerups and description. Both click handling and the tooltip depend on this order: Start
 * and SetItem must run before HandleClick, ShowTooltip or BuildTooltip.
 */
using System;
using System.Collections.Generic;
using NORDEVEX;
using NORDEVEX.UI;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
[System.Obsolete]
public class UIShopCardItem : UIBehaviour
{

    /// <summary>
    /// Raised by HandleClick with the item last passed to SetItem, or with null if SetItem was
    /// never called.
    /// </summary>
    public event Action<InstancedItem> OnPurchase;
    
    
    [Header("UI Elements")]
    [SerializeField]
    private TextMeshProUGUI txtItemName;
    
    [SerializeField]
    private TextMeshProUGUI txtItemPrice;

    [SerializeField]
    private TextMeshProUGUI txtItemTier;

    [SerializeField]
    private Button btnConfirm;

    [SerializeField]
    private Image imgItem;
    
    [SerializeField]
    private UIItemShapeGrid shapeGrid;
    
    [SerializeField]
    private VerticalLayoutGroup layoutGroup;

    [SerializeField]
    private NORDEVEX.ColorSchemeCollection colorScheme;
    
    /// <summary>
    /// Set only by SetItem. ShowTooltip and BuildTooltip dereference it without a null check.
    /// </summary>
    private InstancedItem _instancedItem;
    /// <summary>
    /// Resolved in Start. HandleClick reads it, so a click before Start throws a
    /// NullReferenceException.
    /// </summary>
    private IInventoryManager _inventoryManager;

    /// <summary>
    /// These three values go straight to DOShakeAnchorPos in PlayErrorFeedback as duration in
    /// seconds, strength and vibrato.
    /// </summary>
    [SerializeField]
    [Header("ShakeConfig")]
    private float shakeDuration = 0.1f;
    [SerializeField]
    private float shakeStrength = 1f;
    [SerializeField]
    private int shakeVibrato = 10;
    
    [NonSerialized]
    private RectTransform m_Rect;
    /// <summary>
    /// Caches the RectTransform on first use. Unity's overloaded == also treats a destroyed
    /// component as null, so the getter fetches it again in that case.
    /// </summary>
    private RectTransform rectTransform
    {
        get
        {
            if (m_Rect == null)
            {
                m_Rect = GetComponent<RectTransform>();
            }
            
            return m_Rect;
        }
    }
    protected override void Start()
    {
        btnConfirm.onClick.AddListener(HandleClick);
        // Resolved from the shared container rather than injected, so it is available only from
        // Start onward.
        _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
    }

    public InstancedItem InstancedItem => _instancedItem;
    
    public void HandleClick()
    {
        // During Battle the click is swallowed and no purchase event is raised.
        if (_inventoryManager.InventoryState == InventoryState.Battle)
            return;
        OnPurchase?.Invoke(InstancedItem);
    }

    void SetItemData(InventoryItemData itemData, ItemRarity itemRarity)
    {
        shapeGrid.UpdateItem(itemData);
        txtItemName.text = itemData.itemName;
        // The price depends on the rarity and is shown with a "g" suffix, so a price of 12 reads
        // "12g".
        txtItemPrice.text = itemData.Price(itemRarity).ToString() + "g";

        // Unity's bool conversion on objects skips the tier label when it is unassigned or
        // destroyed.
        if (txtItemTier)
        {
            // Find takes the first colour entry whose tier matches. If none matches, the label
            // keeps its current colour but still gets its text.
            var textColor = colorScheme.textSchemes.colors.Find(x=>x.tier == itemRarity);
            if (textColor != null)
            {
                txtItemTier.color = textColor.colorPrimary;
            }

            txtItemTier.text = GetTierText(itemRarity);
        }

        
        Debug.Log("SetData " + itemData);
        // Layout runs last so the new texts and grid are measured.
        DoLayout();
    }

    public static string GetTierText(ItemRarity itemRarity)
    {
        // Rarity values start at zero but are shown starting at one: rarity 0 gives "Tier 1", and
        // 2 gives "Tier 3".
        return "Tier " + (((int)itemRarity) + 1);
    }

    public void SetItem(InstancedItem item)
    {
        this._instancedItem = item;
        SetItemData(item.ItemData, item.Rarity);
    }

    void DoLayout()
    {
        // The forced rebuild comes first so child text sizes are current. After it, the group
        // recalculates vertically, and its preferred height becomes the card height.
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        layoutGroup.CalculateLayoutInputVertical();
        layoutGroup.SetLayoutVertical();
        float height = layoutGroup.preferredHeight;
        Debug.Log("Pref height for card = " + height);
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }

    
    /// <summary>
    /// Raised only through EmitOnInternalShowTooltip, and its pair only through
    /// EmitOnInternalHideTooltip.
    /// </summary>
    public event Action OnInternalShowTooltip;
    
    public event Action OnInternalHideTooltip;
    
    public void ShowTooltip(bool isShow)
    {
        
       // The controller is resolved on every call from the item's data. A null result means this
       // item has no tooltip, and the call does nothing.
       var tooltipController = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>()
           .ResolveTooltip(_instancedItem.ItemData);
       if (tooltipController == null)
       {
           return;
       }

       if (isShow)
       {
           // BuildTooltip is passed as a callback, so the content is built against whatever
           // _instancedItem holds when the controller invokes it.
           tooltipController.ShowTooltip<UIShopCardItem>(BuildTooltip, this);
       }
       else
       {
           tooltipController.Hide();
       }
    }
    
    [Obsolete]
    void BuildTooltip(TooltipBuilder builder)
    {
        string itemName = NORDEVEX.TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetTermItemName(_instancedItem.ItemData), _instancedItem.ItemData.itemName);
        string strDamage = NORDEVEX.TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.Damage));
        string strAttackSpeed = NORDEVEX.TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.AttackSpeed));
        string strCritChance = NORDEVEX.TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.CritChance));
        string strCritDamage = NORDEVEX.TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.CritModifier));
        string strRange = NORDEVEX.TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.Range));
        string strLifeSteal = NORDEVEX.TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(ItemStatID.Lifesteal));
        
        string strDPS = NORDEVEX.TranslationUtil.GetTermTranslationSafe("Item_Stat_DPS");
        string strScaling = NORDEVEX.TranslationUtil.GetTermTranslationSafe("Item_Stat_Scaling");
        string strBlockDamage = NORDEVEX.TranslationUtil.GetTermTranslationSafe("Item_Stat_Block_Damage");
        string strBlockCooldown = NORDEVEX.TranslationUtil.GetTermTranslationSafe("Item_Stat_Cooldown_Block");
        
        // Lines appear in the order added: item preview, title, key tags, stats, powerups, then
        // description.
        builder.AddItem(_instancedItem, true);
        
        builder.AddLine(itemName, UILineStyle.Title);
        List<string> keyTags = InstancedItem.ItemData.ListKeyTag();
        builder.AddLine(Utilities.TagString(keyTags), UILineStyle.Subtitle);


        // A local function shared by both branches. Powerups therefore follow the weapon stats, or
        // come straight after the tags for other items.
        void AppendPassivePowerups()
        {
            builder.AddSpacer(16);
        
            foreach (var itemPowerUp in _instancedItem.ItemData.powerups)
            {
                var powerup = itemPowerUp;

                // The powerup ID's name serves both as the term lookup key and as the second
                // argument.
                var powerUpText = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(powerup.powerupStatID.ToString()),
                    powerup.powerupStatID.ToString());

                var statMode = Powerup.GetDisplayMode(powerup.powerupStatID);
                builder.AddFormattedStatLine(powerUpText, powerup, statMode);
            }

            // Dynamic powerups may be null, so the list is checked before the loop.
            if (_instancedItem.ItemData.dynamicPowerups != null && _instancedItem.ItemData.dynamicPowerups.Count > 0)
            {
                foreach (var dynamicPowerup in _instancedItem.ItemData.dynamicPowerups)
                {
                    var powerUpText =
                        TranslationUtil.GetTermTranslationItemDynamicPowerUp(dynamicPowerup, builder.StyleManifest);
                    builder.AddLine(powerUpText);
                }
            }
        }

        
        // Only weapon data gets a stat block. Other item types go straight to powerups.
        if (_instancedItem.ItemData is InventoryWeaponData weapon)
        {
            builder.AddSpacer(16);

            // Attack speed is tiered by rarity. It divides damage for DPS and is shown below as
            // either attack speed or block cooldown.
            float attackSpeed = InventoryItemData.GetTieredValue(weapon.attackSpeed, _instancedItem.Rarity, 0);
            
            

            if (!weapon.isShieldItem)
            {
                var tieredDamage = InventoryItemData.GetTieredDamage(weapon.damage, _instancedItem.Rarity, 0);
                builder.AddLine(string.Format("{0}: {1}", strDamage, (int) tieredDamage.baseDamage));
                builder.AddScalingDescriptionLine(strScaling, tieredDamage);

                float damageBuff = 0;
                
                // The zero check avoids dividing by zero. For example, base damage 30 with attack
                // speed 1.5 shows a DPS of 20.
                if(attackSpeed != 0) 
                    builder.AddStatLine(strDPS, (int) ((tieredDamage.baseDamage + damageBuff) / attackSpeed), damageBuff / attackSpeed);

                float critChance = InventoryItemData.GetTieredValue(weapon.critChance, _instancedItem.Rarity, 0);
                float critChanceBuff = 0;
            
                // Crit chance is stored as a fraction and shown as a whole percent: 0.25 becomes
                // 25%. The cast truncates, so 0.257 shows 25.
                builder.AddStatLine(strCritChance, (int)((critChance + critChanceBuff) * 100), critChanceBuff * 100, "%");

                float critMod = InventoryItemData.GetTieredValue(weapon.critModifier, _instancedItem.Rarity, 0);
                float critModBuff = 0;
            
                // Crit modifier uses the same scaling: 1.5 becomes 150%.
                builder.AddStatLine(strCritDamage, (int)((critMod + critModBuff) * 100), critModBuff * 100, "%");

                TooltipBuilder.AppendDetailedStatLine(strRange, StatDisplayMode.Meters, builder, weapon.range, 
                    _instancedItem, null, ItemStatID.Range, false, null);
                
                TooltipBuilder.AppendDetailedStatLine(strLifeSteal, StatDisplayMode.Percentage,
                    builder, weapon.lifeSteal, _instancedItem, null, ItemStatID.Lifesteal);
                
                List<ItemPowerUp> _empty = new List<ItemPowerUp>();
                TooltipBuilder.AppendStatLine(builder, _instancedItem, _empty, ItemStatID.ProjectileSpeed);
                TooltipBuilder.AppendStatLine(builder, _instancedItem, _empty, ItemStatID.PiercingShots);
                TooltipBuilder.AppendStatLine(builder, _instancedItem, _empty, ItemStatID.CriticalFocus);
            }
            else
            {
                // Shields replace the damage, DPS, crit, range and lifesteal lines with block
                // damage and its scaling.
                float blockBuffer = 0;
                    
                var blockItemValue = InventoryItemData.GetTieredBlock(weapon.blockValues, _instancedItem.Rarity, 0);

                builder.AddStatLine(strBlockDamage, (int)(blockItemValue.value + blockBuffer), blockBuffer, " " + strDamage);
                builder.AddScalingDescriptionLine(strScaling, blockItemValue);
            }
            // The same tiered attackSpeed value is labelled as block cooldown for shields and as
            // attack speed otherwise, with an "s" unit.
            builder.AddStatLine(weapon.isShieldItem ? strBlockCooldown : strAttackSpeed,
                attackSpeed, 0,
                "s",
                0);

            AppendPassivePowerups();
        }
        else
        {
            AppendPassivePowerups();
        }

        // Description lines are written only when the item data has hasDescription set.
        if (_instancedItem.ItemData.hasDescription)
        {
            bool hasDisplayedEffects = false;
            
            // The item description is added only if its translation key exists. Each behaviour
            // routine then adds its own description line.
            if(TranslationUtil.HasI2Key(I2TermsUtility.GetItemDescription(_instancedItem.ItemData.ItemID)))
            {
                var key = NORDEVEX.TranslationUtil.GetTermDescription(_instancedItem.ItemData);
                builder.AddLine(key, UILineStyle.Description);
                hasDisplayedEffects = true;
            }
            
            
            if (_instancedItem.ItemData.behaviourRoutines != null && _instancedItem.ItemData.behaviourRoutines.Count > 0)
            {
                foreach (var behaviourRoutine in _instancedItem.ItemData.behaviourRoutines)
                {
                    var key = NORDEVEX.TranslationUtil.GetTermDescription(behaviourRoutine);
                    builder.AddLine(key, UILineStyle.Description);
                    hasDisplayedEffects = true;
                }
            }

            // If neither step added a line, the item description is added anyway, so a described
            // item always shows at least one description line.
            if (hasDisplayedEffects == false)
            {
                var key = NORDEVEX.TranslationUtil.GetTermDescription(_instancedItem.ItemData);
                builder.AddLine(key, UILineStyle.Description);
            }
        }
    }
    public Vector3[] WorldCorners
    {
        get
        {
            // Each read allocates a new four-element array. Unity fills it with the corners in
            // bottom-left, top-left, top-right, bottom-right order.
            var rt = GetComponent<RectTransform>();
            Vector3[] worldCorners = new Vector3[4];
            
            rt.GetWorldCorners(worldCorners);

            return worldCorners;
        }
    }

    public void HighlightObjectController(bool isHighlight)
    {
        // The child is looked up by name on each call. If it is missing, Find returns null and the
        // access throws.
        transform.Find("HighlightController").gameObject.SetActive(isHighlight);
    }
    
    public void ChangeHighlightStateTransition(bool isHighlight)
    {
        // Turning Highlight on or off always hides HighlightController.
        transform.Find("Highlight").gameObject.SetActive(isHighlight);
        transform.Find("HighlightController").gameObject.SetActive(false);
    }


    /// <summary>
    /// Public emitters that let other components raise the card's tooltip events.
    /// </summary>
    public void EmitOnInternalHideTooltip()
    {
        OnInternalHideTooltip?.Invoke();
    }

    public void EmitOnInternalShowTooltip()
    {
        OnInternalShowTooltip?.Invoke();
    }

    public void PlayErrorFeedback()
    {
        // The shake moves the anchored position, so a failed purchase briefly offsets the card
        // inside its layout. A running shake is completed first, so shakes never stack offsets.
        rectTransform.DOKill(true);
        rectTransform.DOShakeAnchorPos(shakeDuration, shakeStrength, shakeVibrato);
    }
}

}
