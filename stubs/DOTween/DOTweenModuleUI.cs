// Stand-in for DG.Tweening.DOTweenModuleUI: the shortcuts on canvas groups, graphics (images, texts) and rect transforms.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Only a few of DOTween's UI shortcuts exist in this stub; the real module also has
    /// DOAnchorPos, DOSizeDelta, DOPivot, DOFillAmount and others.
    /// </summary>
    public static class DOTweenModuleUI
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration) =>
            ShortcutExtensions.Float(target, () => target.alpha, v => target.alpha = v, endValue, duration);

        /// <summary>Tweens the alpha of the graphic's colour only.</summary>
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration) =>
            Colour(target, () => target.color, v =>
            {
                var c = target.color;
                c.a = v.a;
                target.color = c;
            }, new Color(0f, 0f, 0f, endValue), duration);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration) =>
            Colour(target, () => target.color, v => target.color = v, endValue, duration);

        /// <summary>
        /// DOTween's DOAnchorPosX and DOAnchorPosY also take an optional snapping argument, which
        /// this stub lacks.
        /// </summary>
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration) =>
            Vector(target, () => target.anchoredPosition, v => target.anchoredPosition = new Vector2(v.x, target.anchoredPosition.y), new Vector2(endValue, 0f), duration);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration) =>
            Vector(target, () => target.anchoredPosition, v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, v.y), new Vector2(0f, endValue), duration);

        /// <summary>Shakes the anchored position and brings it back to where it was.</summary>
        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            var shake = new Shake(duration, new Vector3(strength, strength, 0f), vibrato, randomness, fadeOut, true);
            var tween = new TweenerCore<Vector2, Vector2, VectorOptions>(() => target.anchoredPosition, v => target.anchoredPosition = v, Vector2.zero, duration, (start, _, t) =>
            {
                var offset = shake.At(t);
                var p = new Vector2(start.x + offset.x, start.y + offset.y);
                return snapping ? new Vector2(Mathf.Round(p.x), Mathf.Round(p.y)) : p;
            });
            tween.target = target;
            tween.defaultEase = Ease.Linear;
            return DOTween.Add(tween);
        }

        private static TweenerCore<Color, Color, ColorOptions> Colour(Object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            var tween = new TweenerCore<Color, Color, ColorOptions>(getter, setter, endValue, duration, Lerp.Color);
            tween.target = target;
            return DOTween.Add(tween);
        }

        private static TweenerCore<Vector2, Vector2, VectorOptions> Vector(Object target, DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            var tween = new TweenerCore<Vector2, Vector2, VectorOptions>(getter, setter, endValue, duration, Lerp.Vector2);
            tween.target = target;
            return DOTween.Add(tween);
        }
    }
}
