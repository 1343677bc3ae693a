/*
 * Shows the current difficulty's icon and name in a HUD canvas group, fading it in whenever
 * DataManager reports a difficulty update. Any master game state other than GameEpilogue hides it
 * at once and clears isSetup. SetVisibility then ignores every call, hide or show, until the next
 * non-null difficulty update. Subscriptions made in Start are removed in OnDestroy.
 */
using NORDEVEX.FSM;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
	public class HUDUIDifficulty : MonoBehaviour
	{
		[SerializeField] private Image imageIcon;
		[SerializeField] private TextMeshProUGUI textDiff;
		[SerializeField] private CanvasGroup canvasGroup;
		[Header("Tween")]
		[SerializeField] private float tweenDuration = 0.2f;
		[SerializeField] private Ease tweenEase = Ease.Linear;
		/// <summary>
		/// Set only by Show with non-null data. It gates SetVisibility in both directions, so
		/// before setup even a hide request is ignored.
		/// </summary>
		private bool isSetup;
		private MasterGameStateMachine _masterStateMachine;
		private void Start()
		{
			_masterStateMachine = CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>();
			_masterStateMachine.OnStateChange += HandleMasterGameStateDidChange;
			DataManager.Instance.OnDifficultyUpdate += Show;
			// The panel starts invisible and stays that way until the first difficulty update.
			canvasGroup.alpha = 0f;
		}
		private void HandleMasterGameStateDidChange(MasterGameState masterGameState)
		{
			if (masterGameState != MasterGameState.GameEpilogue)
			{
				SetVisibility(false);
				isSetup = false;
			}
		}
		public void SetVisibility(bool isShow)
		{
			if (!isSetup) return;
			if (isShow)
			{
				// Fading only from alpha 0 means a show request while visible or mid-fade starts
				// no second tween.
				if (canvasGroup.alpha == 0) canvasGroup.DOFade(1, tweenDuration).SetEase(tweenEase);
				return;
			}
			// Hiding is instant rather than tweened, and it does not stop a fade-in already
			// running.
			canvasGroup.alpha = 0;
		}
		private void Show(DifficultyModifierData data)
		{
			if (data == null) return;
			isSetup = true;
			imageIcon.sprite = data.icon;
			textDiff.text = data.NameUI;
			SetVisibility(true);
		}
		private void OnDestroy()
		{
			// Both subscriptions added in Start are removed here.
			DataManager.Instance.OnDifficultyUpdate -= Show;
			if (_masterStateMachine != null) _masterStateMachine.OnStateChange -= HandleMasterGameStateDidChange;
		}
	}
}
