// Stand-in for DOTween's tween core (DG.Tweening: Tween, Tweener, Sequence), run on the engine's simulated clock with linear easing.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    // Easing is linear here: only the start and end values are kept exact.
    public enum Ease { Linear, InQuad, OutQuad, OutCubic, InQuart, OutQuart, InOutQuart, InOutQuint, InBack, OutBack, OutElastic }

    /// <summary>
    /// Only Fast is defined here, unlike DOTween, whose RotateMode also offers FastBeyond360,
    /// WorldAxisAdd and LocalAxisAdd.
    /// </summary>
    public enum RotateMode { Fast }

    public abstract class Tween
    {
        internal object target;
        internal float delay;
        internal float elapsed;
        internal TweenCallback onComplete;
        internal bool active = true;
        internal bool started;
        internal bool complete;
        internal int born;

        internal Tween(object target)
        {
            this.target = target;
            TweenManager.Add(this);
        }

        internal abstract float Duration { get; }
        internal virtual void Startup() { }
        internal abstract void Render(float time);
        internal abstract void Finish();

        // Goes to `time` after the tween began (its delay included; a hair short of the end counts as the end,
        // for the float sum of frame steps); true once it is over or gone.
        internal bool GoTo(float time)
        {
            if (!active || complete)
                return true;
            if (target is UnityEngine.Object unityTarget && unityTarget == null)
            {
                DoKill();
                return true;
            }
            if (time < delay)
                return false;
            if (!started)
            {
                started = true;
                Startup();
            }
            if (time - delay < Duration - 0.0001f)
            {
                Render(time - delay);
                return false;
            }
            complete = true;
            Finish();
            if (active && onComplete != null)
                onComplete();
            return true;
        }

        internal virtual void DoKill()
        {
            active = false;
            TweenManager.Remove(this);
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener(object target) : base(target) { }

        internal abstract void SwapFrom();
    }

    /// <summary>
    /// This core takes a single type parameter and computes each frame with the lerp passed to it,
    /// unlike DOTween's TweenerCore, which takes three type parameters (the value type, the stored
    /// type and the plugin options) and leaves the interpolation to a plugin.
    /// </summary>
    sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly System.Func<T, T, float, T> lerp;
        readonly float duration;
        bool isFrom;
        T start;
        T end;

        internal TweenerCore(object target, DOGetter<T> getter, DOSetter<T> setter, T end, float duration, System.Func<T, T, float, T> lerp) : base(target)
        {
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override float Duration { get { return duration; } }

        internal override void Startup()
        {
            if (!isFrom)
                start = getter();
        }

        internal override void Render(float time)
        {
            setter(lerp(start, end, time / duration));
        }

        internal override void Finish()
        {
            setter(end);
        }

        // From(): the given value becomes the start, shown now; the current value becomes the end.
        internal override void SwapFrom()
        {
            isFrom = true;
            start = end;
            end = getter();
            setter(start);
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<Tween> tweens = new List<Tween>();
        readonly List<float> starts = new List<float>();
        float lastStart;

        internal Sequence() : base(null) { }

        public Sequence Append(Tween t)
        {
            return Insert(Duration, t);
        }

        public Sequence Join(Tween t)
        {
            return Insert(lastStart, t);
        }

        Sequence Insert(float at, Tween t)
        {
            TweenManager.Remove(t);
            tweens.Add(t);
            starts.Add(at);
            lastStart = at;
            return this;
        }

        internal override float Duration
        {
            get
            {
                float duration = 0;
                for (int i = 0; i < tweens.Count; i++)
                    duration = System.Math.Max(duration, starts[i] + tweens[i].delay + tweens[i].Duration);
                return duration;
            }
        }

        internal override void Render(float time)
        {
            for (int i = 0; i < tweens.Count && active; i++)
                if (time >= starts[i])
                    tweens[i].GoTo(time - starts[i]);
        }

        internal override void Finish()
        {
            for (int i = 0; i < tweens.Count && active; i++)
                tweens[i].GoTo(float.PositiveInfinity);
        }

        internal override void DoKill()
        {
            base.DoKill();
            foreach (Tween t in tweens)
                t.DoKill();
        }
    }

    // Advances every live top-level tween by Time.deltaTime once a frame; a tween starts on the frame after its creation.
    static class TweenManager
    {
        static readonly List<Tween> live = new List<Tween>();
        static readonly System.Func<bool> busy = () => live.Count > 0;
        static int ticks;

        internal static void Add(Tween t)
        {
            t.born = ticks;
            live.Add(t);
            Engine.FrameTick -= Tick;
            Engine.FrameTick += Tick;
            if (!Engine.Pending.Contains(busy))
                Engine.Pending.Add(busy);
        }

        internal static void Remove(Tween t)
        {
            live.Remove(t);
        }

        internal static void KillTarget(object target)
        {
            foreach (Tween t in live.ToArray())
            {
                if (target != null && Equals(t.target, target))
                {
                    t.DoKill();
                }
            }
        }

        static void Tick()
        {
            int now = ticks;
            float deltaTime = Time.deltaTime;
            foreach (Tween t in live.ToArray())
            {
                if (!t.active || t.born >= now)
                    continue;
                bool over;
                try
                {
                    t.elapsed += deltaTime;
                    over = t.GoTo(t.elapsed);
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e.ToString());
                    over = true;
                }
                if (over)
                {
                    t.active = false;
                    live.Remove(t);
                }
            }
            ticks++;
        }
    }
}
