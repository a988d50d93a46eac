// Stand-in for DOTween (DG.Tweening): Tween, Tweener, Sequence, the fluent settings, DOTween, and the frame runner.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease;
        internal TweenCallback onComplete;
        internal TweenCallback onStepComplete;
        internal bool killed;
        internal bool completed;
        internal bool sequenced;
        internal bool started;
        internal float elapsed;          // time since creation (or since its place in a sequence), delay included
        internal int stepsDone;          // loops already completed

        internal Tween()
        {
            ease = DOTween.defaultEaseType;
        }

        internal void KillTween(bool complete)
        {
            if (killed) return;
            if (complete && loops >= 0) Goto(delay + duration * loops);
            killed = true;
        }

        internal bool TargetIsGone
        {
            get { return target is UnityEngine.Object o && o == null; }
        }

        /// <summary>Called once, when the delay is over: a tweener reads its start value here.</summary>
        internal virtual void Startup() { }

        /// <summary>Puts the tween at its place for the ratio (0..1) of one loop; backwards on a Yoyo's way back.</summary>
        internal abstract void Apply(float ratio, bool backwards);

        /// <summary>Moves the tween to the time t (delay included), calling the callbacks passed on the way.</summary>
        internal void Goto(float t)
        {
            if (killed || completed) return;
            elapsed = t;
            if (t < delay) return;
            if (!started)
            {
                started = true;
                Startup();
            }
            float inLoops = t - delay;
            bool infinite = loops < 0;
            if (duration <= 0f)
            {
                int total = infinite ? 1 : loops;
                while (stepsDone < total && !killed)
                {
                    stepsDone++;
                    Apply(1f, IsBack(stepsDone - 1));
                    if (onStepComplete != null) onStepComplete();
                }
                if (!infinite && !killed) Finish();
                return;
            }
            int loopNow = (int)Math.Floor(inLoops / duration);
            if (!infinite && loopNow >= loops)
            {
                while (stepsDone < loops && !killed)
                {
                    Apply(1f, IsBack(stepsDone));
                    stepsDone++;
                    if (onStepComplete != null) onStepComplete();
                }
                if (!killed) Finish();
                return;
            }
            while (stepsDone < loopNow && !killed)
            {
                Apply(1f, IsBack(stepsDone));
                stepsDone++;
                if (onStepComplete != null) onStepComplete();
            }
            if (killed) return;
            float pos = inLoops - loopNow * duration;
            Apply(pos / duration, IsBack(loopNow));
        }

        bool IsBack(int loop)
        {
            return loopType == LoopType.Yoyo && loop % 2 == 1;
        }

        void Finish()
        {
            completed = true;
            if (!sequenced) killed = true;
            if (onComplete != null) onComplete();
        }

        internal float Eased(float ratio, bool backwards)
        {
            return EaseCurves.Evaluate(ease, backwards ? 1f - ratio : ratio);
        }
    }

    public class Tweener : Tween
    {
        readonly Func<Action<float>> startup;
        Action<float> apply;

        /// <summary>startup reads the start value and returns what sets the value for an eased ratio.</summary>
        internal Tweener(object target, float duration, Func<Action<float>> startup)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
        }

        internal override void Startup()
        {
            apply = startup();
        }

        internal override void Apply(float ratio, bool backwards)
        {
            if (apply != null) apply(Eased(ratio, backwards));
        }
    }

    /// <summary>
    /// Only intervals and callbacks can be placed in this stub's Sequence. It has no Append, Join
    /// or Insert, so its tween list stays empty and Apply only moves time and fires callbacks.
    /// DOTween's Sequence also nests tweens at those positions.
    /// </summary>
    public sealed class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> tweens = new List<KeyValuePair<float, Tween>>();
        readonly List<KeyValuePair<float, TweenCallback>> callbacks = new List<KeyValuePair<float, TweenCallback>>();
        readonly HashSet<int> fired = new HashSet<int>();

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += Math.Max(0f, interval);
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            if (callback != null) callbacks.Add(new KeyValuePair<float, TweenCallback>(duration, callback));
            return this;
        }

        internal override void Apply(float ratio, bool backwards)
        {
            float position = duration * Eased(ratio, backwards);
            foreach (var kv in tweens)
            {
                if (killed) return;
                if (position >= kv.Key) kv.Value.Goto(position - kv.Key);
            }
            for (int i = 0; i < callbacks.Count && !killed; i++)
            {
                // The fired set is never cleared, so each callback runs once in the sequence's
                // life, even when the sequence loops. DOTween calls a looping sequence's callbacks
                // again on each loop.
                if (callbacks[i].Key <= position && fired.Add(i)) callbacks[i].Value();
            }
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween; with complete, it first jumps to its end and calls OnComplete. A null tween is ignored.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null) t.KillTween(complete);
        }
    }

    /// <summary>The settings and callbacks, chained on any tween.</summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null) t.ease = ease == Ease.Unset ? DOTween.defaultEaseType : ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && !t.started) t.delay = Math.Max(0f, delay);
            return t;
        }

        /// <summary>loops -1: for ever.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t != null && !t.started) t.loops = loops == 0 ? 1 : (loops < 0 ? -1 : loops);
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null && !t.started) t.loopType = loopType;
            return SetLoops(t, loops);
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onComplete = action;
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onStepComplete = action;
            return t;
        }
    }

    public static class DOTween
    {
        /// <summary>The ease a new tween takes.</summary>
        public static Ease defaultEaseType = Ease.OutQuad;

        static readonly List<Tween> active = new List<Tween>();

        public static Sequence Sequence()
        {
            var s = new Sequence();
            Register(s);
            return s;
        }

        /// <summary>Tweens a float from startValue to endValue, handing each value to setter.</summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return Make(setter, () => startValue, v => setter(v), endValue, duration,
                (a, b, r) => a + (b - a) * r);
        }

        /// <summary>Kills the tweens with this target; returns how many.</summary>
        public static int Kill(object target, bool complete = false)
        {
            if (target == null) return 0;
            int n = 0;
            foreach (Tween t in active.ToArray())
            {
                if (t.killed || !ReferenceEquals(t.target, target)) continue;
                t.Kill(complete);
                n++;
            }
            active.RemoveAll(t => t.killed);
            return n;
        }

        internal static Tweener Make<T>(object target, Func<T> getter, Action<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp)
        {
            var t = new Tweener(target, duration, () =>
            {
                T start = getter();
                return r => setter(lerp(start, endValue, r));
            });
            Register(t);
            return t;
        }

        internal static void Register(Tween t)
        {
            active.Add(t);
            DOTweenComponent.Ensure();
        }

        /// <summary>One frame of every running tween.</summary>
        internal static void Update(float deltaTime)
        {
            foreach (Tween t in active.ToArray())
            {
                if (t.killed) continue;
                if (t.TargetIsGone)
                {
                    t.killed = true;
                    continue;
                }
                try
                {
                    t.Goto(t.elapsed + deltaTime);
                }
                catch (Exception e)
                {
                    t.killed = true;
                    Debug.LogException(e);
                }
            }
            active.RemoveAll(t => t.killed);
        }
    }

    /// <summary>The hidden runner: advances the tweens by the engine's frame time.</summary>
    internal class DOTweenComponent : MonoBehaviour
    {
        static DOTweenComponent instance;

        internal static void Ensure()
        {
            if (instance != null) return;
            var go = new GameObject("[DOTween]");
            go.hideFlags = HideFlags.HideInHierarchy;
            DontDestroyOnLoad(go);
            instance = go.AddComponent<DOTweenComponent>();
        }

        void Update()
        {
            DOTween.Update(Time.deltaTime);
        }
    }
}
