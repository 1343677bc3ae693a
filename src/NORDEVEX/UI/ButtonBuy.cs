/*
 * Drives a 3D buy button in the shop: mouse callbacks are filtered by cursor mode and the current
 * inventory region, then scale the button up or down with DOTween and raise hover, exit and click
 * events. Hovering or clicking also records the button's shop item as the inventory movement's
 * current item unless the tooltip shows a temporary item. Services are resolved from the shared
 * container in Awake, and inventory state changes switch the button's instanced material and price
 * text between a disabled look and an animated return to enabled.
 */
using System;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
	public class ButtonBuy : MonoBehaviour
	{
		[SerializeField] private Vector3 targetScale;
		[SerializeField] private float durationScale;
		[SerializeField] private Ease ease;
		
		private Vector3 _defaultScale;
		/// <summary>
		/// Guards MouseEnter and MouseExit so repeated calls do not restart the scale tween or
		/// raise the events twice.
		/// </summary>
		private bool isMouseEnter = false;

		private IInventoryManager _inventoryManager;
		private IShopItem3DProvider _shopItem3DProvider;
		private CursorManager _cursorManager;
		private IInventoryMovement _inventoryMovement;

		[Header("Tween")]
		[SerializeField] private float durationButtonDisable = 0.2f;
		[SerializeField] private Ease easeButtonDisable = Ease.Linear;


		[Header("Color Text Disable")]
		[SerializeField] private TextMeshPro textPrice;
		[SerializeField] private bool useColorDisable;
		[SerializeField] private float alphaDisable;
		[SerializeField] private Color colorDisable;
		[SerializeField] private Color colorEnable;
		private InstancedMaterialHelper _helper;

		#region Events

		public event Action<int> eventOnMouseClick;
		public event Action eventOnMouseHover;
		public event Action eventOnMouseExit;

		#endregion

		#region Init

		private UIItemToolTip3D _uiItemToolTip3D;
		private UIShopItem3D _uiShopItem3D;
		public UIItemToolTip3D UIItemToolTip3D
		{
			set => _uiItemToolTip3D = value;
		}
		public UIShopItem3D UIShopItem3D
		{
			set => _uiShopItem3D = value;
		}

		#endregion

		private void Awake()
		{
			_inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
			_shopItem3DProvider = CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
			_cursorManager = CoreLifetimeScope.SharedContainer.Resolve<CursorManager>();
			_inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();

			// Unsubscribed in OnDestroy; the helper exists only when a MeshRenderer is on this
			// object, and OnDisableButton does nothing without it.
			_inventoryManager.OnInventoryState += OnDisableButton;

			if(TryGetComponent(out MeshRenderer meshRenderer))
			{
				_helper = new InstancedMaterialHelper(meshRenderer);
			}

			// Captured before any hover tween so MouseExit can scale back to the size set in the
			// scene.
			_defaultScale = gameObject.transform.localScale;
		}

		private void OnMouseEnter()
		{
			if (!_cursorManager.IsUsingMouse || _inventoryMovement.CurrentRegion == Region.Sell)
			{
				return;
			}

			MouseEnter();
		}

		private void OnMouseExit()
		{
			if (!_cursorManager.IsUsingMouse || _inventoryMovement.CurrentRegion == Region.Sell)
			{
				return;
			}

			MouseExit();
		}
		
		private void OnMouseDown()
		{
			if (_inventoryMovement.CurrentRegion == Region.Sell)
			{
				return;
			}

			if (Input.GetMouseButtonDown(0))
			{
				MouseDown((int)MouseButton.Left);
			}
		}

		/// <summary>
		/// Right clicks are polled here, since OnMouseDown above checks only the left button;
		/// leaving mouse mode while over the button forces an exit so the hover state does not stay
		/// on.
		/// </summary>
		private void OnMouseOver()
		{
			if (!_cursorManager.IsUsingMouse)
			{
				MouseExit();
				return;
			}

			if (Input.GetMouseButtonDown(1))
			{
				MouseDown((int)MouseButton.Right);
			}
		}

		#region Handle Mouse Logic

		public void MouseEnter()
		{
			if (_inventoryManager.InventoryState != InventoryState.Shopping || isMouseEnter)
			{
				return;
			}

			// Reached only in the shopping state; the tooltip's temporary item never becomes the
			// current shop item.
			if (!_uiItemToolTip3D.IsTempItem){
				if(_inventoryMovement.CurrentUIShopItem3D == null || _inventoryMovement.CurrentUIShopItem3D != _uiShopItem3D){
					_inventoryMovement.CurrentUIShopItem3D = _uiShopItem3D;
				}
			}
			isMouseEnter = true;
			transform.DOScale(targetScale, durationScale).SetEase(ease);
			eventOnMouseHover?.Invoke();
		}

		public void MouseExit()
		{
			if(!isMouseEnter){
				return;
			}
			// The current item is cleared only if it is still this button's item, so exiting does
			// not wipe a selection made by another button.
			if(!_uiItemToolTip3D.IsTempItem && _inventoryMovement.CurrentUIShopItem3D == _uiShopItem3D){
				_inventoryMovement.CurrentUIShopItem3D = null;
			}

			isMouseEnter = false;
			transform.DOScale(_defaultScale, durationScale).SetEase(ease);
			eventOnMouseExit?.Invoke();
		}

		public void MouseDown(int mouse)
		{
			if(_inventoryMovement.CurrentUIShopItem3D == null || _inventoryMovement.CurrentUIShopItem3D != _uiItemToolTip3D){
				if(!_uiItemToolTip3D.IsTempItem){
					_inventoryMovement.CurrentUIShopItem3D = _uiShopItem3D;
				}
			}

			// Passing -1 updates the current shop item without raising the click event.
			if (mouse == -1) return;
			eventOnMouseClick?.Invoke(mouse);
		}

		#endregion
		
		public void OnDisableButton()
		{
			if(_helper == null){
				return;
			}

			Sequence sequence = DOTween.Sequence();
			// Entering the fusion machine state switches the material flag on and greys the price
			// text at once; leaving it while the flag is still on tweens _lerpTime from 0 to 1
			// while the text is restored, and clears the flag when that tween completes.
			if (_inventoryManager.InventoryState == InventoryState.FusionMachine)
			{
				_helper.InstancedMaterial.SetInt("_UseColorDisable", 1);
				if (useColorDisable)
				{
					textPrice.color = colorDisable;
				}
				else
				{
					textPrice.DOFade(alphaDisable, 0);
				}
			}
			else if(_helper.InstancedMaterial.GetInt("_UseColorDisable") == 1)
			{
				sequence.Append(DOTween.To(() => 0f, value =>{ _helper.InstancedMaterial.SetFloat("_lerpTime", value); }, 1, durationButtonDisable).SetEase(easeButtonDisable).OnComplete( () => { _helper.InstancedMaterial.SetInt("_UseColorDisable", 0);}));
				if (useColorDisable)
				{
					sequence.Join(textPrice.DOColor(colorEnable, durationButtonDisable).SetEase(easeButtonDisable));
				}
				else
				{
					sequence.Join(textPrice.DOFade(1, durationButtonDisable).SetEase(easeButtonDisable));
				}
			}
		}

		private void OnDestroy()
		{
			_inventoryManager.OnInventoryState -= OnDisableButton;
			if(_helper != null){
				_helper.Dispose();
				_helper = null;
			}
		}
	}
}
