// Stand-in for DOTween's API (DG.Tweening: DOTween, the shortcuts on Transform, SpriteRenderer, UI.Image and TextMeshProUGUI, and the tween settings/control extensions).
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return new Sequence();
        }

        // Kills the tweens made by shortcuts on this target (tweens nested in a Sequence belong to the Sequence).
        public static void Kill(object target)
        {
            TweenManager.KillTarget(target);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return new TweenerCore<Color>(null, getter, setter, endValue, duration, Lerp.Rgba);
        }
    }

    static class Lerp
    {
        internal static float Float(float a, float b, float p)
        {
            return a + (b - a) * p;
        }

        internal static Vector3 Vector(Vector3 a, Vector3 b, float p)
        {
            return new Vector3(Float(a.x, b.x, p), Float(a.y, b.y, p), Float(a.z, b.z, p));
        }

        internal static Color Rgba(Color a, Color b, float p)
        {
            return new Color(Float(a.r, b.r, p), Float(a.g, b.g, p), Float(a.b, b.b, p), Float(a.a, b.a, p));
        }

        // RotateMode.Fast: each Euler angle turns the shortest way.
        internal static Vector3 Angles(Vector3 a, Vector3 b, float p)
        {
            return new Vector3(a.x + Turn(a.x, b.x) * p, a.y + Turn(a.y, b.y) * p, a.z + Turn(a.z, b.z) * p);
        }

        static float Turn(float from, float to)
        {
            return ((to - from) % 360 + 540) % 360 - 180;
        }

        internal static float Axis(Vector3 v, int axis)
        {
            return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        }

        internal static Vector3 WithAxis(Vector3 v, int axis, float value)
        {
            return new Vector3(axis == 0 ? value : v.x, axis == 1 ? value : v.y, axis == 2 ? value : v.z);
        }

        internal static float Snap(float value, bool snapping)
        {
            return snapping ? (float)System.Math.Round(value) : value;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            // In this stub snapping is ignored and positions stay fractional, unlike DOTween,
            // which rounds them to whole numbers when snapping is true.
            return new TweenerCore<Vector3>(target, () => target.position, v => target.position = v, endValue, duration, Lerp.Vector);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3>(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, Lerp.Vector);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping)
        {
            return LocalMoveAxis(target, 0, endValue, duration, snapping);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return LocalMoveAxis(target, 1, endValue, duration, snapping);
        }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration)
        {
            return LocalMoveAxis(target, 2, endValue, duration, false);
        }

        static Tweener LocalMoveAxis(Transform target, int axis, float endValue, float duration, bool snapping)
        {
            return new TweenerCore<float>(target, () => Lerp.Axis(target.localPosition, axis),
                v => target.localPosition = Lerp.WithAxis(target.localPosition, axis, Lerp.Snap(v, snapping)), endValue, duration, Lerp.Float);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3>(target, () => target.localScale, v => target.localScale = v, endValue, duration, Lerp.Vector);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return ScaleAxis(target, 0, endValue, duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return ScaleAxis(target, 1, endValue, duration);
        }

        static Tweener ScaleAxis(Transform target, int axis, float endValue, float duration)
        {
            return new TweenerCore<float>(target, () => Lerp.Axis(target.localScale, axis),
                v => target.localScale = Lerp.WithAxis(target.localScale, axis, v), endValue, duration, Lerp.Float);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            // mode is ignored in this stub, so every angle turns the shortest way, unlike DOTween,
            // which honours other RotateMode values such as FastBeyond360.
            return new TweenerCore<Vector3>(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, Lerp.Angles);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            // As with DORotate, mode is ignored here.
            return new TweenerCore<Vector3>(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, Lerp.Angles);
        }

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return new TweenerCore<Color>(target, () => target.color, c => target.color = c, endValue, duration, Lerp.Rgba);
        }

        // DOTween's UI and TextMeshPro modules: fade the alpha of an Image's or a text's color.
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return new TweenerCore<float>(target, () => target.color.a, a =>
            {
                Color color = target.color;
                color.a = a;
                target.color = color;
            }, endValue, duration, Lerp.Float);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            // The ease argument is dropped in this stub, unlike DOTween, which applies that easing
            // curve to the tween.
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T From<T>(this T t) where T : Tweener
        {
            t.SwapFrom();
            return t;
        }
    }

    public static class TweenExtensions
    {
        // Safe on a null tween, as DOTween's is.
        public static void Kill(this Tween t)
        {
            if (t != null && t.active)
                t.DoKill();
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }
    }
}
