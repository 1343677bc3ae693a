// Stand-in for DG.Tweening.DOTweenAnimation: a component that builds one tween from its inspector settings when it wakes, and plays, pauses or rewinds it.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Builds one tween in Awake from its fields, copies its timing settings onto it, and kills it
    /// on destroy; play, pause and rewind act on that tween only.
    /// </summary>
    public class DOTweenAnimation : MonoBehaviour
    {
        public enum AnimationType
        {
            None,
            Move,
            LocalMove,
            Scale,
            Fade
        }

        public AnimationType animationType;
        public float duration = 1f;
        public float delay;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType;
        public bool isIndependentUpdate;
        public bool autoPlay = true;
        public bool autoKill = true;

        /// <summary>The end of Fade.</summary>
        public float endValueFloat;

        /// <summary>The end of Move, LocalMove and Scale.</summary>
        public Vector3 endValueV3;

        private Tween _tween;

        private void Awake()
        {
            _tween = CreateTween();
            if (_tween == null)
            {
                return;
            }
            _tween.delay = delay;
            _tween.easeType = easeType;
            _tween.loops = loops;
            _tween.loopType = loopType;
            _tween.isIndependentUpdate = isIndependentUpdate;
            _tween.autoKill = autoKill;
            _tween.isPlaying = autoPlay;
        }

        private void OnDestroy() => _tween?.Kill();

        public void DOPlay() => _tween?.Play();

        public void DOPause()
        {
            if (_tween != null && _tween.active)
            {
                _tween.isPlaying = false;
            }
        }

        /// <summary>Brings the target back to its start values and pauses.</summary>
        public void DORewind()
        {
            if (_tween != null && _tween.active)
            {
                _tween.Rewind();
            }
        }

        private Tween CreateTween()
        {
            switch (animationType)
            {
                case AnimationType.Move:
                    return transform.DOMove(endValueV3, duration);
                case AnimationType.LocalMove:
                    return transform.DOLocalMove(endValueV3, duration);
                case AnimationType.Scale:
                    return transform.DOScale(endValueV3, duration);
                case AnimationType.Fade:
                    // This stub fades only a CanvasGroup or Graphic on this object, and otherwise
                    // makes no tween, unlike DOTween's component, which can also fade a
                    // SpriteRenderer.
                    if (TryGetComponent(out CanvasGroup group))
                    {
                        return group.DOFade(endValueFloat, duration);
                    }
                    if (TryGetComponent(out Graphic graphic))
                    {
                        return graphic.DOFade(endValueFloat, duration);
                    }
                    return null;
                default:
                    return null;
            }
        }
    }
}
