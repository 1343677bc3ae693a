/*
 * Shows one character archetype as a selectable preview on a pedestal. On Start it waits for the
 * archetype's first aspect prefab to finish instantiating through Addressables and parents it
 * under the slot. It then strips the gameplay components and child lights from that instance,
 * freezes its Rigidbody and sets the Animator into preview mode. Selecting the slot takes a
 * spotlight from a pool and fades its lights in, and deselecting returns it to the pool. Mouse
 * events are forwarded only while the cursor manager reports normal control. Lock swaps renderer
 * materials for lockMaterial, and is reapplied after loading if it was called before the preview
 * existed.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using NORDEVEX.UI;
using Hellmade.Sound;
using UnityAtoms;
using VContainer;

namespace NORDEVEX
{
    public class CharacterSelectSlot : MonoBehaviour
    {
        public CharacterArchetypeData ArchetypeData => archetypeData;

        public event Action<CharacterSelectSlot> eventOnMouseEnter;
        public event Action<CharacterSelectSlot> eventOnMouseDown;
        /// <summary>
        /// Arguments are the hero, true on enter and false on exit, the action to offer, and this
        /// slot on enter or null on exit.
        /// </summary>
        public event Action<Hero, bool, HeroActions, CharacterSelectSlot> eventOnTrigger;

        [SerializeField] CharacterArchetypeData archetypeData;
        [SerializeField] GameObject spotLightPrefab;
        [SerializeField] float lightHeight;
        [SerializeField] Material lockMaterial;
        [SerializeField] float spotLightIntensity = 30f;
        [SerializeField] float pointLightIntensity = 8f;
        [SerializeField] Ease lightEase = Ease.OutQuad;

        private bool _isSelected;
        private Transform _spotlightTransform;
        private Transform _characterTransform;
        private Quaternion _defaultCharacterQuaternion;
        ICursorManager cursorManager;
        private bool _isLocked;
        /// <summary>
        /// Stays false while Lock has been called but no preview model existed to recolor, so
        /// Initialization can apply the lock once the model is loaded.
        /// </summary>
        private bool _lockConfigured;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Only a real change reaches UpdateState, so setting true twice never retrieves a
                // second spotlight.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    UpdateState(_isSelected);
                }
            }
        }
        public bool IsLocked => _isLocked;

        public Transform PreviewTransform => _characterTransform;

        void UpdateState(bool isSelect)
        {
            if (isSelect)
            {
                // The null check keeps one spotlight per slot, and the release branch below clears
                // the reference.
                if (_spotlightTransform == null)
                {
                    var newPosition = transform.position + new Vector3(0, lightHeight, 0);
                    _spotlightTransform = PoolManager.GetPool(spotLightPrefab)
                        .RetrieveObject(new Vector3(0, lightHeight, 0),
                            Quaternion.identity, transform)
                        .transform;
                    // The world position is set explicitly to lightHeight above the slot with
                    // identity rotation after retrieval, not left to the offset passed to the
                    // pool.
                    _spotlightTransform.transform.position = newPosition;
                    _spotlightTransform.transform.rotation = Quaternion.identity;

                    // Spot and point lights start at zero and tween up to their configured
                    // intensities over 0.2 seconds with lightEase, and lights of other types keep
                    // their prefab intensity.
                    foreach (var light in _spotlightTransform.GetComponentsInChildren<Light>())
                    {
                        if (light.type == LightType.Spot)
                        {
                            light.intensity = 0;
                            light.DOIntensity(spotLightIntensity, 0.2f).SetEase(lightEase);
                        }
                        else if (light.type == LightType.Point)
                        {
                            light.intensity = 0;
                            light.DOIntensity(pointLightIntensity, 0.2f).SetEase(lightEase);
                        }
                    }
                }
            }
            else
            {
                if (_spotlightTransform != null)
                {
                    PoolManager.Release(_spotlightTransform.gameObject);
                    // Clearing the reference lets the next selection take a fresh spotlight from
                    // the pool.
                    _spotlightTransform = null;
                }
            }
        }

        private void Start()
        {
            Initialization();
        }

        /// <summary>
        /// Each helper is disposed when the slot is destroyed.
        /// </summary>
        List<InstancedMaterialHelper> _materialHelpers = new();

        private void OnDestroy()
        {
            _materialHelpers.ForEach(x => { x.Dispose(); });
        }

        private void OnMouseEnter()
        {
            // Hover events are dropped unless the control state is Normal.
            if (cursorManager.GameControlState != ControlState.Normal)
                return;
            eventOnMouseEnter?.Invoke(this);
        }

        private void OnMouseDown()
        {
            // Clicks are also dropped while the UI input component reports StopInput.
            if (cursorManager.GameControlState != ControlState.Normal || UIGetInputRewired.Instance.StopInput)
                return;
            eventOnMouseDown?.Invoke(this);
        }

        /// <summary>
        /// Marks the slot locked. The lock material is applied to every mesh and skinned mesh
        /// renderer only if the preview model already exists, otherwise the material is applied
        /// later in Initialization.
        /// </summary>
        public void Lock()
        {
            _isLocked = true;

            if (_characterTransform)
            {
                MeshRenderer[] renderers = _characterTransform.GetComponentsInChildren<MeshRenderer>();
                SkinnedMeshRenderer[] renderersSkinned =
                    _characterTransform.GetComponentsInChildren<SkinnedMeshRenderer>();
                foreach (var renderer in renderers)
                {
                    renderer.material = lockMaterial;
                }

                foreach (var renderer in renderersSkinned)
                {
                    renderer.material = lockMaterial;
                }

                _lockConfigured = true;
            }
        }

        private GameObject previewCharObject;

        /// <summary>
        /// Called from Start and blocks on WaitForCompletion until the prefab instance exists, so
        /// everything after the load runs in the same frame.
        /// </summary>
        public void Initialization()
        {
            // Matched by exact runtime type, so a subclass of one of these components is not
            // removed from the preview.
            List<Type> components = new List<Type>
            {
                typeof(Hero),
                typeof(HeroFlash),
                typeof(HeroMovement),
                typeof(MovementSFXEmitter),
                typeof(DustTrailEmitter),
                typeof(PointContainer),
                typeof(MountingManager),
                typeof(AnchoringManager),
                typeof(DashProvider)
            };

            // Only aspect 0 is previewed, so the archetype needs at least one aspect or the
            // indexer throws.
            AssetReference characterReference = archetypeData.aspects[0].characterPrefab;
            var handel = characterReference.InstantiateAsync(transform.position, transform.rotation, null);
            handel.WaitForCompletion();
            GameObject character = handel.Result;
            previewCharObject = character;
            character.transform.SetParent(transform);
            // When the preview object is destroyed, the tracker releases the Addressables instance
            // it came from.
            NotifyOnDestroy lifetimeTracker = character.AddComponent<NotifyOnDestroy>();
            lifetimeTracker.AssetReference = characterReference;
            lifetimeTracker.OnDestroyed +=
                (assetReference, tracker) => Addressables.ReleaseInstance(tracker.gameObject);

            _characterTransform = character.transform;
            // Saved so OnEnable can restore the model to its spawn rotation after the slot is
            // re-enabled.
            _defaultCharacterQuaternion = _characterTransform.transform.rotation;

            // Applies a lock that was requested before the model was loaded.
            if (_isLocked && !_lockConfigured)
                Lock();

            foreach (Component component in character.GetComponents<Component>())
            {
                if (components.Contains(component.GetType()))
                {
                    // Destroy runs at the end of the frame, so the removed components still exist
                    // during the rest of this method.
                    Destroy(component);
                }
            }

            Rigidbody rb = character.GetComponent<Rigidbody>();
            if (rb)
            {
                rb.constraints = RigidbodyConstraints.FreezeAll;
            }

            foreach (var light in character.GetComponentsInChildren<Light>())
            {
                Destroy(light.gameObject);
            }

            Animator animator = character.GetComponent<Animator>();
            if (animator)
            {
                animator.SetBool("Preview", true);
            }

            // The mouse handlers read this manager, and it is only assigned here at the end of
            // Initialization.
            cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
        }

        public void UpdateCharacterModifications(CharacterData characterData)
        {
            // Either applies a modification data asset to the model, or builds texture overrides
            // from the modification list.
            if (characterData.useModificationData && characterData.modificationData.RuntimeKeyIsValid())
            {
                DataManager.Instance.AssetService
                    .LoadModificationData(characterData)
                    .ApplyModification(_characterTransform);
            }
            else
            {
                // SetPropertyBlock replaces a renderer's whole block, so one block gathers every
                // mod's texture.
                MaterialPropertyBlock mpb = new MaterialPropertyBlock();
                foreach (var mod in characterData.modifications)
                {
                    if (mod.modMaterial)
                    {
                        // Renderers are fetched again for each mod. Each pass re-applies the
                        // growing block, so after the last mod every renderer carries all the mod
                        // textures.
                        MeshRenderer[] renderers = _characterTransform.GetComponentsInChildren<MeshRenderer>();
                        SkinnedMeshRenderer[] renderersSkinned =
                            _characterTransform.GetComponentsInChildren<SkinnedMeshRenderer>();
                        mpb.SetTexture(mod.materialProperty, mod.texture);

                        foreach (var renderer in renderers)
                        {
                            renderer.SetPropertyBlock(mpb);
                        }

                        foreach (var renderer in renderersSkinned)
                        {
                            renderer.SetPropertyBlock(mpb);
                        }
                    }
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            Hero hero = other.GetComponent<Hero>();
            if (hero)
            {
                eventOnTrigger?.Invoke(hero, true, HeroActions.SwapCharacter, this);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            Hero hero = other.GetComponent<Hero>();
            if (hero)
            {
                // Exit clears the offer with HeroActions.None and no slot.
                eventOnTrigger?.Invoke(hero, false, HeroActions.None, null);
            }
        }

        /// <summary>
        /// On the first enable previewCharObject is still null because it is only created in Start.
        /// Later re-enables restore the preview animation flag and the saved rotation.
        /// </summary>
        private void OnEnable()
        {
            if (previewCharObject)
            {
                Animator anim = previewCharObject.GetComponent<Animator>();
                if (anim)
                {
                    anim.SetBool("Preview", true);
                }

                if (_characterTransform)
                {
                    _characterTransform.rotation = _defaultCharacterQuaternion;
                }
            }
        }
    }
}
