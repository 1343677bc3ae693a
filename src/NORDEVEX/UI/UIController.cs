/*
 * Builds the row of controller button hints from a list of UIControllerTypeButton entries. Show
 * rebuilds the contents, then activates both this object and the separate lock/unlock container;
 * Hide deactivates them. Each entry picks a prefab and a parent by its type, has its sprites and
 * colors copied onto the prefab's images, and gets its label through UIButtonController.SetText.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UIController : MonoBehaviour
    {
        #region Editor
        [SerializeField] private UIButtonController navigativePrefab;
        [SerializeField] private UIButtonController switchPrefab;
        [SerializeField] private UIButtonController uiButtonControllerPrefab;
        [Header("UI Lock And Unlock")]
        [SerializeField] private Transform lockAndUnlockTransform;

        /// <summary>
        /// Child alignment given to the layout group of lock and unlock buttons.
        /// </summary>
        [SerializeField] private TextAnchor _anchor;
        [Range(0,96)]
        [SerializeField] private float normalImageSize;
        [Range(0, 96)]
        [SerializeField] private float adjustableImageSize;
        #endregion

        public void BuildContents(List<UIControllerTypeButton> listTypeButton)
        {
            // CleanUp runs first. Its destroys are deferred, but its loop over children ends
            // before new buttons are added, so the new ones are not removed.
            CleanUp();
            foreach (UIControllerTypeButton uIControllerTypeButton in listTypeButton)
            {
                // Switch uses its own prefab under this object. Lock and Unlock go to
                // lockAndUnlockTransform with the configured alignment. Navigative adds nothing,
                // and every other type uses the generic prefab under this object.
                switch (uIControllerTypeButton.type)
                {
                    case TypeUIControllerButton.Switch:
                        InitObject(switchPrefab, uIControllerTypeButton);
                        break;
                    case TypeUIControllerButton.Unlock:
                        InitObject(uiButtonControllerPrefab, uIControllerTypeButton,lockAndUnlockTransform,_anchor);
                        break;
                    case TypeUIControllerButton.Lock:
                        InitObject(uiButtonControllerPrefab, uIControllerTypeButton, lockAndUnlockTransform,_anchor);
                        break;
                    case TypeUIControllerButton.Navigative:
                        break;
                    default:
                        InitObject(uiButtonControllerPrefab, uIControllerTypeButton);
                        break;
                }
            }
        }

        private void InitObject(UIButtonController objectPrefab, UIControllerTypeButton typeButton)
        {
            UIButtonController uIButtonController = Instantiate(objectPrefab, transform);
            SetupImagesGameobject(uIButtonController, typeButton.sprites, typeButton.type);
        }
        private void InitObject(UIButtonController objectPrefab, UIControllerTypeButton typeButton, Transform newTransform, TextAnchor anchor)
        {
            // Without a lock/unlock container, Lock and Unlock entries are dropped.
            if (newTransform == null) { return; }
            UIButtonController uIButtonController = Instantiate(objectPrefab, newTransform);
            HorizontalLayoutGroup component = uIButtonController.GetComponent<HorizontalLayoutGroup>();
            // Alignment is set only when the prefab root has a HorizontalLayoutGroup.
            if (component)
            {
                component.childAlignment = anchor;
            }
            SetupImagesGameobject(uIButtonController, typeButton.sprites, typeButton.type);
        }

        /// <summary>
        /// Inside this method, the parameter named gameObject hides the component's own gameObject
        /// property.
        /// </summary>
        private void SetupImagesGameobject(UIButtonController gameObject, List<SpriteButton> sprites, TypeUIControllerButton type)
        {
            Image[] listImageGameobject = gameObject.GetComponentsInChildren<Image>();
            // Sprites are matched by index to Image components in the order
            // GetComponentsInChildren returns them, the root included. If the counts differ, for
            // example 3 images and 2 sprites, none are changed and the prefab's own images stay.
            if (listImageGameobject.Length == sprites.Count)
            {
                for (int i = 0; i < listImageGameobject.Length; i++)
                {
                    listImageGameobject[i].sprite = sprites[i].sprite;
                    listImageGameobject[i].color = sprites[i].colorStyle;
                }
            }
            // The label is set whether or not the sprites matched.
            gameObject.SetText(type);
        }

        private void CleanUp()
        {
            // Removes every child of both parents, not only the ones created here.
            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }
            if (lockAndUnlockTransform != null)
            {
                foreach (Transform child in lockAndUnlockTransform)
                {
                    Destroy(child.gameObject);
                }
            }
        }

        public void Hide()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
            // The lock/unlock container is switched on its own as well.
            if (lockAndUnlockTransform != null && lockAndUnlockTransform.gameObject.activeSelf)
            {
                lockAndUnlockTransform.gameObject.SetActive(false);
            }
        }

        public void Show(List<UIControllerTypeButton> listTypeButton)
        {
            // Contents are rebuilt on every Show, even when the hints are already visible.
            BuildContents(listTypeButton);
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            if (lockAndUnlockTransform != null && !lockAndUnlockTransform.gameObject.activeSelf)
            {
                lockAndUnlockTransform.gameObject.SetActive(true);
            }
        }
    }
}
