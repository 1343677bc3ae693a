using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Sits on the instance of a ranged weapon and plays its look during a shot: optionally a
    /// scale-in on appear and a scale-out on disappear instead of the weapon simply showing and
    /// hiding, and the attack state on the instance's animator.
    /// </summary>
    public class RangedWeaponControllerBase : MonoBehaviour
    {
        [SerializeField] private bool overrideAppear;
        [SerializeField] private bool overrideDisappear;
        [SerializeField] private Animator animator;
        [SerializeField] private string attackStateParameter = "Attack";

        private StandardRangedWeapon _weapon;
        private bool _isAttacking;

        protected StandardRangedWeapon Weapon => _weapon;

        public bool IsAttacking => _isAttacking;

        public virtual bool HasAppearOverride => overrideAppear;

        public virtual bool HasDisappearOverride => overrideDisappear;

        public virtual void Setup(StandardRangedWeapon weapon)
        {
            _weapon = weapon;
            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
            }
        }

        /// <summary>
        /// Back to the idle state before a new shot.
        /// </summary>
        public virtual void ResetState()
        {
            _isAttacking = false;
            if (animator != null)
            {
                animator.SetBool(attackStateParameter, false);
            }
        }

        /// <summary>
        /// The weapon grows from nothing to its current scale.
        /// </summary>
        public virtual Tween CreateAppearTween(float duration, Ease ease, Vector3 targetPosition)
        {
            Vector3 scale = transform.localScale;
            transform.localScale = Vector3.zero;
            return transform.DOScale(scale, duration).SetEase(ease);
        }

        /// <summary>
        /// The weapon shrinks to nothing; its scale is put back once it is gone.
        /// </summary>
        public virtual Tween CreateDisappearTween(float duration, Ease ease)
        {
            Vector3 scale = transform.localScale;
            return transform.DOScale(Vector3.zero, duration).SetEase(ease)
                .OnComplete(() => transform.localScale = scale);
        }

        /// <summary>
        /// The shot has been fired.
        /// </summary>
        public virtual void SetAttackState()
        {
            _isAttacking = true;
            if (animator != null)
            {
                animator.SetBool(attackStateParameter, true);
            }
        }
    }
}
