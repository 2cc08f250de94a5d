// Replacement of DOTween (DG.Tweening): working tweens advanced by the engine's frames, with
// easing (Linear; OutQuad by default), onComplete and the Change* calls, DOTween.To and the
// shortcuts the project calls (DOScale, DOLocalMoveY, DOPunchPosition, CanvasGroup.DOFade).
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>Advances every running tween once a frame.</summary>
    public class DOTweenComponent : MonoBehaviour
    {
        void Update() => DOTween.Update(Time.deltaTime);
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct VectorOptions
    {
        public bool snapping;
    }

    public struct FloatOptions
    {
        public bool snapping;
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear = 1, OutQuad = 6 }

    public abstract class Tween
    {
        public TweenCallback onComplete;
        internal float m_Duration;
        internal float m_Elapsed;
        internal Ease m_Ease = Ease.OutQuad;
        internal bool m_Active = true;

        /// <summary>
        /// Every ease other than Linear is computed here as OutQuad, -p(p-2), so p 0.5 gives 0.75.
        /// DOTween itself evaluates each Ease's own curve, and this stub's Ease has only these two
        /// members.
        /// </summary>
        internal float Eased(float p) => m_Ease == Ease.Linear ? p : -p * (p - 2);

        internal abstract void Apply(float position);

        /// <summary>Advances by dt; true once complete.</summary>
        internal bool Step(float dt)
        {
            m_Elapsed = Math.Min(m_Elapsed + dt, m_Duration);
            float p = m_Duration <= 0 ? 1 : m_Elapsed / m_Duration;
            Apply(p);
            if (p >= 1)
            {
                m_Active = false;
                onComplete?.Invoke();
                return true;
            }
            return false;
        }
    }

    public abstract class Tweener : Tween
    {
        public abstract Tweener ChangeEndValue(object newEndValue, bool snapStartValue);
        public abstract Tweener ChangeEndValue(object newEndValue, float newDuration = -1, bool snapStartValue = false);
        public abstract Tweener ChangeStartValue(object newStartValue, float newDuration = -1);
        public abstract Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration = -1);
    }

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;
        public T2 startValue;
        public T2 endValue;
        public TPlugOptions plugOptions;
        internal Func<T2, T2, float, T1> m_Evaluate;

        internal override void Apply(float position) => setter(m_Evaluate(startValue, endValue, Eased(position)));

        void Restart(float newDuration)
        {
            if (newDuration >= 0) m_Duration = newDuration;
            m_Elapsed = 0;
            // Here any Change call revives a completed tween and runs it again. In DOTween, tweens
            // are killed on completion by default (autoKill), and a killed tween can no longer be
            // changed.
            if (!m_Active)
            {
                m_Active = true;
                DOTween.Add(this);
            }
        }

        public override Tweener ChangeEndValue(object newEndValue, bool snapStartValue) => ChangeEndValue(newEndValue, -1, snapStartValue);

        public override Tweener ChangeEndValue(object newEndValue, float newDuration = -1, bool snapStartValue = false)
        {
            if (snapStartValue) startValue = (T2)(object)getter();
            endValue = (T2)newEndValue;
            Restart(newDuration);
            return this;
        }

        public override Tweener ChangeStartValue(object newStartValue, float newDuration = -1)
        {
            startValue = (T2)newStartValue;
            Restart(newDuration);
            return this;
        }

        public override Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration = -1)
        {
            startValue = (T2)newStartValue;
            endValue = (T2)newEndValue;
            Restart(newDuration);
            return this;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> s_Tweens = new List<Tween>();
        static DOTweenComponent s_Runner;

        internal static void Add(Tween tween)
        {
            if (s_Runner == null)
            {
                s_Tweens.Clear();
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_Runner = go.AddComponent<DOTweenComponent>();
            }
            s_Tweens.Add(tween);
        }

        internal static void Update(float dt)
        {
            foreach (var tween in s_Tweens.ToArray())
            {
                if (!tween.m_Active || tween.Step(dt))
                {
                    s_Tweens.Remove(tween);
                }
            }
        }

        internal static TweenerCore<T, T, TOptions> Make<T, TOptions>(DOGetter<T> getter, DOSetter<T> setter, T start, T end, float duration, Func<T, T, float, T> evaluate) where TOptions : struct
        {
            var tween = new TweenerCore<T, T, TOptions> { getter = getter, setter = setter, startValue = start, endValue = end, m_Duration = duration, m_Evaluate = evaluate };
            Add(tween);
            return tween;
        }

        internal static float Lerp(float a, float b, float t) => a + (b - a) * t;

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Make<float, FloatOptions>(getter, setter, getter(), endValue, duration, Lerp);
        }

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            float value = startValue;
            return Make<float, FloatOptions>(() => value, v => setter(value = v), startValue, endValue, duration, Lerp);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.m_Ease = ease;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return DOTween.Make<Vector3, VectorOptions>(() => target.localScale, v => target.localScale = v, target.localScale, Vector3.one * endValue, duration, Vector3.LerpUnclamped);
        }

        /// <summary>Moves only the local y; the other axes stay as they are during the tween.</summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            var start = target.localPosition;
            var tween = DOTween.Make<Vector3, VectorOptions>(() => target.localPosition, v =>
            {
                var p = target.localPosition;
                target.localPosition = new Vector3(p.x, snapping ? (float)Math.Round(v.y) : v.y, p.z);
            }, start, new Vector3(start.x, endValue, start.z), duration, Vector3.LerpUnclamped);
            tween.plugOptions.snapping = snapping;
            return tween;
        }

        /// <summary>Punches out towards start + punch and back to the start, vibrato times.</summary>
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false)
        {
            var start = target.localPosition;
            var tween = DOTween.Make<Vector3, VectorOptions>(() => target.localPosition, v => target.localPosition = v, start, start + punch, duration,
                (a, b, t) => a + (b - a) * (float)(Math.Sin(Math.PI * t * Math.Max(1, vibrato)) * (1 - (1 - elasticity) * t)));
            tween.m_Ease = Ease.Linear;
            return tween;
        }

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Make<float, FloatOptions>(() => target.alpha, v => target.alpha = v, target.alpha, endValue, duration, DOTween.Lerp);
        }
    }
}
