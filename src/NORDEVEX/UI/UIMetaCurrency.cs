/*
 * Shows the two meta-currency amounts from DataManager's global data on a CanvasGroup whose alpha
 * acts as visibility. It listens to master state changes and to material value changes, and
 * unsubscribes from both on destroy. SetVisibility hides the panel when its argument is true. When
 * false, it shows the panel only if at least one currency is above zero.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI {
    public class UIMetaCurrency : MonoBehaviour {
        [SerializeField] private TextMeshProUGUI txtMetaCurrency1;
        [SerializeField] private TextMeshProUGUI txtMetaCurrency2;
        [SerializeField] private CanvasGroup canvasGroup;
        
        private bool forceHide;
        private FSM.MasterGameStateMachine _masterStateMachine;

        void Start() {
            _masterStateMachine = CoreLifetimeScope.SharedContainer.Resolve<FSM.MasterGameStateMachine>();
            _masterStateMachine.OnStateChange += HandleMasterGameStateDidChange;
            DataManager.Instance.OnChangeMaterialValue += UpdateMaterials;
        }

        public void UpdateMetaCurrency1(int material1) {
            if (txtMetaCurrency1) {
                txtMetaCurrency1.text = material1.ToString();
            }
        }
        
        public void UpdateMetaCurrency2(int material2) {
            if (txtMetaCurrency2) {
                txtMetaCurrency2.text = material2.ToString();
            }
        }
        
        private void HandleMasterGameStateDidChange(FSM.MasterGameState masterGameState) {
            // forceHide is true in every master state except Menu, so the panel can only appear in
            // the menu.
            forceHide = masterGameState != FSM.MasterGameState.Menu;
            SetVisibility(forceHide);
        }

        public void SetVisibility(bool isShow) {
            if (isShow) {
                // A true argument hides the panel, so callers pass the hide flag here.
                canvasGroup.alpha = 0;
                return;
            }

            var data = DataManager.Instance.GlobalGameData;
            if (data != null) {
                // Shown when either currency is positive. For example, material1 0 and material2 3
                // gives alpha 1, and both at 0 gives alpha 0.
                canvasGroup.alpha = data is {material1: > 0} || data is { material2: > 0 } ? 1 : 0;
                UpdateMetaCurrency1(data.material1);
                UpdateMetaCurrency2(data.material2);
            }
            else {
                canvasGroup.alpha = 0;
            }
        }

        public void ForceShowUI(bool forceShowUI) {
            var data = DataManager.Instance.GlobalGameData;
            // Unlike SetVisibility, forcing shows the panel even with zero balances. With no
            // global data, the alpha is left unchanged.
            if (data != null) {
                if (forceShowUI) {
                    canvasGroup.alpha = 1;
                    UpdateMetaCurrency1(data.material1);
                    UpdateMetaCurrency2(data.material2);
                }
                else {
                    canvasGroup.alpha = 0;
                }
            }
        }

        private void UpdateMaterials() {
            var data = DataManager.Instance.GlobalGameData;
            if (data != null) {
                UpdateMetaCurrency1(data.material1);
                UpdateMetaCurrency2(data.material2);
            }
        }

        void OnDestroy() {
            DataManager.Instance.OnChangeMaterialValue -= UpdateMaterials;
            if (_masterStateMachine != null) {
                _masterStateMachine.OnStateChange -= HandleMasterGameStateDidChange;
            }
        }
    }
}
