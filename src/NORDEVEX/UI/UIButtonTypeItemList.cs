/*
 * Represents one category tab button: pointer enter and exit from a UIHandlePointer on the same
 * object toggle a hover image, play a hover sound on enter, and raise OnHovered on both.
 */
using NORDEVEX;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
	public class UIButtonTypeItemList : MonoBehaviour
	{
		[SerializeField] private TypeItemList type;
		[SerializeField] private Button _button;
		[SerializeField] private TextMeshProUGUI text;
		[SerializeField] private Image hover;
		[SerializeField] protected bool isArmory = true;
		private ISoundPlayer _soundPlayer;
		public event System.Action OnHovered;

		void Awake() 
		{
			_soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
			// Hides the hover image at start; passing false plays no sound.
			HoverButton(false);

			UIHandlePointer uiHandlePointer = GetComponent<UIHandlePointer>();
			uiHandlePointer.OnEnter += () => HoverButton(true);
			uiHandlePointer.OnExit += () => HoverButton(false);
		}

		public Button ButtonTypeItemList => _button;
		
		/// <summary>
		/// Compared against an enum value cast to int by UIChangeTypeItemList; subclasses may
		/// override it.
		/// </summary>
		public virtual int Type => (int)type;

		public void SelectButton(Color color)
		{
			text.color = color;
		}

		public void HoverButton(bool isHover)
		{
			if (isHover)
			{
				_soundPlayer.PlayUISound(GameSoundID.UIHover);
			}
			this.hover.gameObject.SetActive(isHover);
			OnHovered?.Invoke();
		}
	}
}
