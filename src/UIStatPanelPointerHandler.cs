/*
 * Tracks mouse hover over the stat panel for the UIDescriptionStatManager on this object or a
 * parent. Entering sets Entered; leaving clears it, resets the inventory region to Default and
 * closes the panel. Without a manager, neither event has any effect.
 */
using NORDEVEX;
using NORDEVEX.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIStatPanelPointerHandler : MonoBehaviour,
IPointerEnterHandler, IPointerExitHandler
{
    private UIDescriptionStatManager _manager;
    private IInventoryMovement _inventoryMovement;

    private void Start()
    {
        _manager = GetComponentInParent<UIDescriptionStatManager>(); 
        _inventoryMovement = VContainer.IObjectResolverExtensions.Resolve<IInventoryMovement>(CoreLifetimeScope.SharedContainer);
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (_manager != null) _manager.Entered = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (_manager != null) _manager.Entered = false;
        if (_manager == null || _inventoryMovement == null) return;
        _inventoryMovement.CurrentRegion = Region.Default;
        _manager.OutStatPanel();
    }
}
