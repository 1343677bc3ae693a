/*
 * Drives a clickable 3D level-up button. Mouse hover tints its icon and plays a sound, and a mouse
 * press plays a feedback. OnClick is raised with ExpansionPosition only through EmitOnclick, and
 * only while Interactable is true. Scale tweens show the button and, optionally, remove it.
 * Services are resolved in Start.
 */
using System;
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class LevelUpButtonController : MonoBehaviour 
    {
        [SerializeField] private Transform originTransform;
        [SerializeField] private Transform backgroundTransform;
        [SerializeField] private Transform iconTransform;
        
        [SerializeField] private Color colorFrontHover;
        [SerializeField] private Color colorFrontNormalHover;
        
        [SerializeField] private Ease appearEase;
        [SerializeField] private Ease disappearEase;
        
        [SerializeField] private bool enableDisappearAnimation;
        [SerializeField] private MMFeedbacks feedbackOnClick;

        private Renderer _frontRenderer;
        
        /// <summary>
        /// A property block changes the icon's colour on this renderer without assigning a new
        /// material.
        /// </summary>
        private MaterialPropertyBlock _frontMpb;
        
        private ICursorManager _cursorManager;
        private IInventoryManager _inventoryManager;
        private ISoundPlayer _soundPlayer;
        
        public Vector2Int ExpansionPosition { get; set; }
        /// <summary>
        /// The shader property ID is cached once and shared by every instance.
        /// </summary>
        private static readonly int BaseColorID = Shader.PropertyToID("_BaseColor");
        public event Action<Vector2Int> OnClick;
        
        private bool _interactable;
        public bool Interactable
        {
            get => _interactable;
            set => _interactable = value;
        }

        private void Start()
        {
            _interactable = true;
            _frontRenderer = iconTransform.GetComponent<MeshRenderer>();
            _frontMpb = new MaterialPropertyBlock();
            
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
        }

        /// <summary>
        /// Hover highlights only in mouse mode, but leaving the button always resets the colour.
        /// </summary>
        private void OnMouseEnter()
        {
            if (_cursorManager.GameControlState != ControlState.Mouse)
                return;
            
            OnHighlightButtonLevelup();
        }

        private void OnMouseExit()
        {
            UnHighlightButtonLevelup();
        }

        /// <summary>
        /// A press only plays the feedback. OnClick comes from TriggerOnClickAction or EmitOnclick.
        /// </summary>
        private void OnMouseDown()
        {
            feedbackOnClick.PlayFeedbacks();
        }

        public void TriggerOnClickAction()
        {
            EmitOnclick();
        }
        

        /// <summary>
        /// Grows from zero to full scale over 0.2 s.
        /// </summary>
        public void PlayAppearAnimation()
        {
            originTransform.localScale = Vector3.zero;
            originTransform.DOScale(1, 0.2f).SetEase(appearEase);
        }
        
        /// <summary>
        /// With the animation enabled, the object is destroyed in the tween's completion callback,
        /// 0.2 s after the shrink starts.
        /// </summary>
        public void DestroySelf()
        {
            if (enableDisappearAnimation)
            {
                originTransform.DOScale(0, 0.2f).SetEase(disappearEase).OnComplete(() => Destroy(gameObject));
                return;
            }
            Destroy(gameObject);
        }

        public void OnHighlightButtonLevelup()
        {
            _frontMpb.SetColor(BaseColorID, colorFrontHover);
            _frontRenderer.SetPropertyBlock(_frontMpb);

            _soundPlayer.PlayUISound(GameSoundID.HoverOnLevelUpButton);
        }

        public void UnHighlightButtonLevelup()
        {
            _frontMpb.SetColor(BaseColorID, colorFrontNormalHover);
            _frontRenderer.SetPropertyBlock(_frontMpb);
        }

        /// <summary>
        /// While not interactable, neither the event nor the click sound fires.
        /// </summary>
        public void EmitOnclick()
        {
            if (_interactable)
            {
                OnClick?.Invoke(ExpansionPosition);
                _soundPlayer.PlayUISound(GameSoundID.ClickLevelUp);
            }
        }
    }
}
