/*
 * Shows the main menu by instantiating a composition prefab under a root, adding extra layers to
 * the camera and disabling the global volume, then fading screen overlays from 1 down to 0.
 * StartGame fades the overlays back up to 1, raises OnStartGame while the screen is covered, tears
 * the menu down and fades out again. Awake collects the Overlay components from the two volumes,
 * and DOTween animates all of them together. LoadMenu must run before StartGame because CleanUp
 * restores the culling mask that LoadMenu saved.
 */
using System;
using System.Collections.Generic;
using NORDEVEX.FSM;
using DG.Tweening;
using DuloGames.UI;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Rendering;
using VContainer;

namespace NORDEVEX
{
    [AutoContainerRegister]
    public class MainMenuManager : MonoBehaviour, IMainMenuManager
    {
        [SerializeField]
        private GameObject compositionPrefab;

        [SerializeField]
        private Volume globalVolume;
        [SerializeField]
        private Volume mainMenuVolume;

        [SerializeField]
        new private Camera camera;
        [SerializeField]
        private LayerMask cullingToggleMaskMainMenu;

        [SerializeField]
        private Transform _rootTransform;

        [Header("Transition")]
        [SerializeField]
        private float fadeDuration = .25f;
        [SerializeField]
        private Ease fadeEase = Ease.OutQuad;
        private List<SCPE.Overlay> _overlays = new();

        private GameObject mainMenu;

        private MasterGameStateMachine _masterStateMachine;

        private bool isShowMainMenu;
        public bool IsShowMainMenu => isShowMainMenu;
        private bool isStartGame;
        public bool IsStartGame => isStartGame;

        private int _originalCullingMask;

        public event Action OnStartGame;

        public event Action<bool> eventShowMainMenu;
        private void Awake()
        {
            _masterStateMachine = CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>();

            // An overlay missing from a profile is simply skipped, and the fades affect only the
            // overlays that were found.
            if (mainMenuVolume.profile.TryGet<SCPE.Overlay>(out SCPE.Overlay mainMenuOverlay))
            {
                _overlays.Add(mainMenuOverlay);
            }
            if (globalVolume.profile.TryGet<SCPE.Overlay>(out SCPE.Overlay SCPEOverlay))
            {
                _overlays.Add(SCPEOverlay);
            }
        }
        #region Public Methods

        public void LoadMenu()
        {
            mainMenu = Instantiate(compositionPrefab, _rootTransform);
            MMGameEvent.Trigger("MainMenu");
            // The event receives false while the menu is showing and true once it is cleaned up,
            // the opposite of isShowMainMenu.
            eventShowMainMenu?.Invoke(false);
            isShowMainMenu = true;
            isStartGame = false;
            _rootTransform.gameObject.SetActive(true);
            globalVolume.gameObject.SetActive(false);

            // The mask is saved before the menu layers are OR-ed in, so CleanUp can restore the
            // exact previous value.
            _originalCullingMask = camera.cullingMask;
            camera.cullingMask = camera.cullingMask | cullingToggleMaskMainMenu.value;

            // The overlays start fully on and fade to 0, which reveals the menu.
            FadeOut(null);
        }

        public void StartGame()
        {
            isStartGame = true;
            // OnStartGame fires only after the fade-in completes, while the screen is fully
            // covered, and before the menu is destroyed.
            FadeIn(() =>
            {
                OnStartGame?.Invoke();
                CleanUp();
            });
        }

        private void CleanUp()
        {
            Destroy(mainMenu);
            _rootTransform.gameObject.SetActive(false);
            globalVolume.gameObject.SetActive(true);
            camera.cullingMask = _originalCullingMask;
            eventShowMainMenu?.Invoke(true);

            isShowMainMenu = false;

            // After the scene is restored, the overlays fade from 1 to 0 to reveal the game view.
            FadeOut(null);

        }

        #endregion

        #region Private Methods

        private void FadeIn(Action callbackAction)
        {
            // The overlays are forced to 0 first, so the fade always starts from uncovered
            // whatever their current value.
            _overlays.ForEach(o => o.intensity.Override(0));

            // The getter always returns 0, so the tween interpolates 0 to 1 over fadeDuration with
            // fadeEase.
            DOTween.To(() => 0f, value =>
            {
                _overlays.ForEach(o => o.intensity.Override(value));
            }, 1f, fadeDuration)
                .SetEase(fadeEase)
                .OnComplete(() =>
                {
                    callbackAction?.Invoke();
                });
        }

        private void FadeOut(Action callbackAction)
        {
            _overlays.ForEach(o => o.intensity.Override(1));

            DOTween.To(() => 1f, value =>
            {
                _overlays.ForEach(o => o.intensity.Override(value));
            }, 0f, fadeDuration)
                .SetEase(fadeEase)
                .OnComplete(() =>
                {
                    callbackAction?.Invoke();
                });
        }
        #endregion
    }
}
