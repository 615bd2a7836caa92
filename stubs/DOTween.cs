// A small working replacement for the DOTween tweening plug-in (DG.Tweening): tweens move their
// value over the engine's time with their ease and call back at the end; delayed calls; killing by
// target or all, with or without completing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T value);

    public enum Ease { Linear, InOutSine, InOutQuad }

    public class Tween
    {
        internal object target;
        internal Ease ease;
        internal float duration, elapsed, from, to;
        internal DOSetter<float> setter;
        internal TweenCallback onComplete;

        internal void Apply(float t)
        {
            if (setter == null) return;
            if (ease == Ease.InOutSine) t = (1f - (float)Math.Cos(Math.PI * t)) / 2f;
            else if (ease == Ease.InOutQuad) t = t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) / 2f;
            setter(from + (to - from) * t);
        }

        internal void Complete()
        {
            Apply(1f);
            if (onComplete != null) onComplete();
        }
    }

    public class Tweener : Tween { }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.ease = ease;
            return tween;
        }

        public static T SetTarget<T>(this T tween, object target) where T : Tween
        {
            tween.target = target;
            return tween;
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            Tweener tween = new Tweener { from = getter(), to = endValue, setter = setter, duration = duration };
            tweens.Add(tween);
            return tween;
        }

        public static int Kill(object target, bool complete = false)
        {
            return Stop(tweens.Where(t => Equals(t.target, target)).ToList(), complete);
        }

        public static int KillAll(bool complete = false)
        {
            return Stop(tweens.ToList(), complete);
        }

        internal static void Add(Tween tween)
        {
            tweens.Add(tween);
        }

        internal static void Update(float deltaTime)
        {
            foreach (Tween tween in tweens.ToList())
            {
                if (!tweens.Contains(tween)) continue;
                tween.elapsed += deltaTime;
                if (tween.elapsed < tween.duration)
                {
                    tween.Apply(tween.elapsed / tween.duration);
                    continue;
                }
                tweens.Remove(tween);
                tween.Complete();
            }
        }

        private static int Stop(List<Tween> killed, bool complete)
        {
            foreach (Tween tween in killed) tweens.Remove(tween);
            if (complete) foreach (Tween tween in killed) tween.Complete();
            return killed.Count;
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback)
        {
            Tween tween = new Tween { duration = delay, onComplete = callback };
            DOTween.Add(tween);
            return tween;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return DOTween.To(() => target.fillAmount, v => target.fillAmount = v, endValue, duration).SetTarget(target);
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return DOTween.To(() => target.color.a, v => target.color = new Color(target.color.r, target.color.g, target.color.b, v), endValue, duration).SetTarget(target);
        }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            return DOTween.To(() => target.volume, v => target.volume = v, endValue, duration).SetTarget(target);
        }
    }
}
