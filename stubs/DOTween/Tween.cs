// Stand-in for DOTween's core (DG.Tweening: DOTween, Tween, Tweener, Sequence, Ease, LoopType, TweenCallback, the chain settings):
// tweens interpolate for real, advanced every frame by one global "[DOTween]" runner component, and report completion.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        InSine,
        OutQuad,
        InQuart,
        OutQuart,
        InCirc,
        OutCirc,
        InBack,
        OutBack,
        OutBounce
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public abstract class Tween
    {
        public float easeOvershootOrAmplitude = 1.70158f;
        public float easePeriod;

        internal object target;
        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal bool autoKill = true;
        internal bool active = true;
        internal bool playing = true;
        internal bool started;
        internal bool complete;
        internal TweenCallback onComplete;
        internal TweenCallback onUpdate;
        internal Sequence parent;
        float m_time;

        internal float FullDuration
        {
            get { return delay + (loops < 0 ? float.PositiveInfinity : duration * loops); }
        }

        // Start values are taken when the tween starts (after its delay), as DOTween does.
        internal abstract void Startup();

        // Applies the eased position 0..1 of the current loop.
        internal abstract void Apply(float eased);

        internal void Advance(float dt)
        {
            if (playing)
            {
                Goto(m_time + dt);
            }
        }

        // Moves to localTime (counted from the tween's creation, delay included).
        internal void Goto(float localTime)
        {
            if (!active || complete)
            {
                return;
            }
            // Safe mode: a tween whose target object was destroyed is killed quietly.
            if (target is UnityEngine.Object o && o == null)
            {
                Kill();
                return;
            }
            m_time = localTime;
            if (localTime < delay)
            {
                return;
            }
            if (!started)
            {
                started = true;
                Startup();
            }
            float position = localTime - delay;
            float total = loops < 0 ? float.PositiveInfinity : duration * loops;
            bool done = position >= total;
            int loop;
            float inLoop;
            if (done)
            {
                loop = Math.Max(loops, 1) - 1;
                inLoop = 1f;
            }
            else
            {
                loop = duration > 0f ? (int)(position / duration) : 0;
                inLoop = duration > 0f ? (position - loop * duration) / duration : 1f;
            }
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
            {
                inLoop = 1f - inLoop;
            }
            Apply(Easing.Evaluate(ease, inLoop, easeOvershootOrAmplitude));
            onUpdate?.Invoke();
            if (done && active)
            {
                complete = true;
                onComplete?.Invoke();
                if (autoKill && parent == null)
                {
                    Kill();
                }
            }
        }

        public void Kill(bool complete = false)
        {
            if (!active)
            {
                return;
            }
            if (complete && !this.complete)
            {
                autoKill = false;
                Goto(float.IsInfinity(FullDuration) ? m_time : FullDuration);
            }
            active = false;
            DOTween.Remove(this);
            KillChildren();
        }

        internal virtual void KillChildren()
        {
        }
    }

    public class Tweener : Tween
    {
        readonly Func<Action<float>> m_startup;
        Action<float> m_apply;

        internal Tweener(object target, float duration, Func<Action<float>> startup)
        {
            this.target = target;
            this.duration = duration;
            m_startup = startup;
        }

        internal override void Startup()
        {
            m_apply = m_startup();
        }

        internal override void Apply(float eased)
        {
            m_apply(eased);
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<Tween> m_children = new List<Tween>();
        readonly List<float> m_starts = new List<float>();

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        public Sequence Append(Tween t)
        {
            // DOTween refuses a tween that is killed, already in a sequence, or appended once the
            // sequence has started. This stub takes any tween and places its start at the
            // sequence's current end.
            DOTween.Remove(t);
            t.parent = this;
            m_starts.Add(duration);
            m_children.Add(t);
            duration += t.FullDuration;
            return this;
        }

        internal override void Startup()
        {
        }

        internal override void Apply(float eased)
        {
            float time = eased * duration;
            for (int i = 0; i < m_children.Count; i++)
            {
                if (time >= m_starts[i])
                {
                    m_children[i].Goto(time - m_starts[i]);
                }
            }
        }

        internal override void KillChildren()
        {
            foreach (Tween t in m_children)
            {
                t.Kill();
            }
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> s_tweens = new List<Tween>();
        static DOTweenRunner s_runner;

        static DOTween()
        {
            StandIn.Host.OnReset += () =>
            {
                s_tweens.Clear();
                s_runner = null;
            };
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Add(new Tweener(null, duration, () =>
            {
                int start = getter();
                return e => setter((int)Math.Round(start + (endValue - start) * e));
            }));
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        internal static T Add<T>(T t) where T : Tween
        {
            if (s_runner == null)
            {
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_runner = go.AddComponent<DOTweenRunner>();
            }
            s_tweens.Add(t);
            return t;
        }

        internal static void Remove(Tween t)
        {
            s_tweens.Remove(t);
        }

        internal static int KillTarget(object target, bool complete)
        {
            int count = 0;
            foreach (Tween t in s_tweens.ToArray())
            {
                if (t.active && ReferenceEquals(t.target, target))
                {
                    t.Kill(complete);
                    count++;
                }
            }
            return count;
        }

        internal static void Update(float dt)
        {
            foreach (Tween t in s_tweens.ToArray())
            {
                if (t.active)
                {
                    t.Advance(dt);
                }
            }
        }
    }

    // The global runner that advances every tween once per frame.
    internal sealed class DOTweenRunner : MonoBehaviour
    {
        void Update()
        {
            DOTween.Update(Time.deltaTime);
        }
    }

    /// <summary>
    /// DOTween's setters leave a null or killed tween untouched and return it. These setters have
    /// no such check, so a null tween throws here and a killed one is still changed.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        // The stand-in's curves hold no keys (there is no Editor data), so a curve ease runs linear.
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            t.ease = Ease.Linear;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetAutoKill<T>(this T t) where T : Tween
        {
            t.autoKill = true;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            t.playing = true;
            return t;
        }

        // Waits while the tween is alive and not complete.
        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            return new WaitUntil(() => !t.active || t.complete);
        }
    }

    // DOTween's ease equations for the eases the game uses (t in 0..1).
    internal static class Easing
    {
        internal static float Evaluate(Ease ease, float t, float overshoot)
        {
            switch (ease)
            {
                case Ease.InSine:
                    return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutQuad:
                    return -t * (t - 2f);
                case Ease.InQuart:
                    return t * t * t * t;
                case Ease.OutQuart:
                    t -= 1f;
                    return -(t * t * t * t - 1f);
                case Ease.InCirc:
                    return -((float)Math.Sqrt(1f - t * t) - 1f);
                case Ease.OutCirc:
                    t -= 1f;
                    return (float)Math.Sqrt(1f - t * t);
                case Ease.InBack:
                    return t * t * ((overshoot + 1f) * t - overshoot);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((overshoot + 1f) * t + overshoot) + 1f;
                case Ease.OutBounce:
                    if (t < 1f / 2.75f)
                    {
                        return 7.5625f * t * t;
                    }
                    if (t < 2f / 2.75f)
                    {
                        t -= 1.5f / 2.75f;
                        return 7.5625f * t * t + 0.75f;
                    }
                    if (t < 2.5f / 2.75f)
                    {
                        t -= 2.25f / 2.75f;
                        return 7.5625f * t * t + 0.9375f;
                    }
                    t -= 2.625f / 2.75f;
                    return 7.5625f * t * t + 0.984375f;
                default:
                    return t;
            }
        }
    }
}
