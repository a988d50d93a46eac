// Stand-in for DOTween (DG.Tweening): the shortcut tweens on Unity objects (Transform, RectTransform, UI).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static float Lerp(float a, float b, float r) { return a + (b - a) * r; }
        static Vector2 Lerp(Vector2 a, Vector2 b, float r) { return new Vector2(Lerp(a.x, b.x, r), Lerp(a.y, b.y, r)); }
        static Vector3 Lerp(Vector3 a, Vector3 b, float r) { return new Vector3(Lerp(a.x, b.x, r), Lerp(a.y, b.y, r), Lerp(a.z, b.z, r)); }
        static Color Lerp(Color a, Color b, float r) { return new Color(Lerp(a.r, b.r, r), Lerp(a.g, b.g, r), Lerp(a.b, b.b, r), Lerp(a.a, b.a, r)); }

        // ---- Transform ----

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, Lerp);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.localScale.x,
                v => { Vector3 s = target.localScale; s.x = v; target.localScale = s; }, endValue, duration, Lerp);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Make(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, Lerp);
        }

        /// <summary>Rotates to the euler angles the shortest way round each axis.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Make(target, () => target.eulerAngles, v => target.rotation = Quaternion.Euler(v),
                endValue, duration, LerpAngles);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Make(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v),
                endValue, duration, LerpAngles);
        }

        static Vector3 LerpAngles(Vector3 a, Vector3 b, float r)
        {
            return new Vector3(a.x + ShortestDelta(a.x, b.x) * r, a.y + ShortestDelta(a.y, b.y) * r, a.z + ShortestDelta(a.z, b.z) * r);
        }

        static float ShortestDelta(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }

        /// <summary>Shakes the position with vibrato shakes a second of the given strength, back to the start at the end.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            int shakes = Math.Max(2, (int)(vibrato * duration));
            var offsets = new Vector3[shakes + 1];
            var random = new System.Random();
            double angle = random.NextDouble() * 360.0;
            for (int i = 0; i < shakes; i++)
            {
                float power = fadeOut ? strength * (shakes - i) / shakes : strength;
                double rad = angle * Math.PI / 180.0;
                offsets[i] = new Vector3((float)Math.Cos(rad) * power, (float)Math.Sin(rad) * power, 0f);
                angle += 180.0 + (random.NextDouble() * 2.0 - 1.0) * randomness;
            }
            offsets[shakes] = Vector3.zero;
            Vector3 origin = Vector3.zero;
            var t = new Tweener(target, duration, () =>
            {
                // The shake moves the world position, and since every offset has a z of zero, it
                // moves only x and y. DOTween's own DOShakePosition on a Transform shakes
                // localPosition, and with a float strength it shakes the z axis as well.
                origin = target.position;
                return r =>
                {
                    float k = r * shakes;
                    int i = Math.Min((int)k, shakes - 1);
                    Vector3 p = origin + Lerp(i == 0 ? Vector3.zero : offsets[i - 1], offsets[i], k - i);
                    if (r >= 1f) p = origin;
                    if (snapping) p = new Vector3((float)Math.Round(p.x), (float)Math.Round(p.y), (float)Math.Round(p.z));
                    target.position = p;
                };
            });
            t.ease = Ease.Linear;
            DOTween.Register(t);
            return t;
        }

        // ---- RectTransform ----

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.anchoredPosition.x,
                v => { Vector2 p = target.anchoredPosition; p.x = v; target.anchoredPosition = p; }, endValue, duration, Lerp);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.anchoredPosition.y,
                v => { Vector2 p = target.anchoredPosition; p.y = v; target.anchoredPosition = p; }, endValue, duration, Lerp);
        }

        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.Make(target, () => target.anchorMin, v => target.anchorMin = v, endValue, duration, Lerp);
        }

        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.Make(target, () => target.anchorMax, v => target.anchorMax = v, endValue, duration, Lerp);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.Make(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, Lerp);
        }

        public static Tweener DOPivotX(this RectTransform target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.pivot.x,
                v => { Vector2 p = target.pivot; p.x = v; target.pivot = p; }, endValue, duration, Lerp);
        }

        // ---- UI ----

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.Make(target, () => target.color, v => target.color = v, endValue, duration, Lerp);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            endValue = Math.Max(0f, Math.Min(1f, endValue));
            return DOTween.Make(target, () => target.fillAmount, v => target.fillAmount = v, endValue, duration, Lerp);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.alpha, v => target.alpha = v, endValue, duration, Lerp);
        }

        public static Tweener DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration)
        {
            return DOTween.Make(target, () => new Vector2(target.preferredWidth, target.preferredHeight),
                v => { target.preferredWidth = v.x; target.preferredHeight = v.y; }, endValue, duration, Lerp);
        }

        // ---- killing ----

        /// <summary>Kills the tweens started on this object; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }
    }
}
