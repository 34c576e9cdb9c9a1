// Replacement for DOTween (DG.Tweening): tweens that run on the stand-in player loop, take their
// start value when they start, honour Time.timeScale unless told to ignore it, and ease;
// sequences of tweens, callbacks and intervals. Only what the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only five eases exist in this stub; DOTween's Ease has many more.
    /// </summary>
    public enum Ease { Linear, OutQuad, OutCirc, InBack, OutBack }

    public abstract class Tween
    {
        public TweenCallback onComplete;
        internal object target;
        internal Ease ease = Ease.OutQuad;
        internal float duration, elapsed;
        internal bool ignoreTimeScale;

        // Advances by dt; true once the tween has ended.
        internal abstract bool Step(float dt);

        protected bool Complete()
        {
            onComplete?.Invoke();
            return true;
        }
    }

    public class Tweener : Tween
    {
        private readonly Func<Action<float>> _begin;
        private Action<float> _apply;

        internal Tweener(object target, float duration, Func<Action<float>> begin)
        {
            (this.target, this.duration, _begin) = (target, duration, begin);
        }

        internal override bool Step(float dt)
        {
            _apply ??= _begin();
            elapsed += dt;
            var p = duration <= 0 ? 1 : Math.Min(1, elapsed / duration);
            _apply(Evaluate(p));
            return p >= 1 && Complete();
        }

        private float Evaluate(float p)
        {
            const float s = 1.70158f;
            return ease switch
            {
                Ease.Linear => p,
                Ease.OutCirc => MathF.Sqrt(1 - (p - 1) * (p - 1)),
                Ease.InBack => p * p * ((s + 1) * p - s),
                Ease.OutBack => (p - 1) * (p - 1) * ((s + 1) * (p - 1) + s) + 1,
                _ => -p * (p - 2)
            };
        }
    }

    /// <summary>
    /// This stub never applies a sequence's own ease, so SetEase on a Sequence changes nothing,
    /// while DOTween eases a sequence's whole timeline.
    /// </summary>
    public class Sequence : Tween
    {
        private readonly List<(float at, Tween tween, TweenCallback callback)> _items = new();
        private int _next;

        public Sequence Append(Tween tween)
        {
            DOTween.Running.Remove(tween); // it plays inside the sequence only
            _items.Add((duration, tween, null));
            duration += tween.duration;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            _items.Add((duration, null, callback));
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        internal override bool Step(float dt)
        {
            elapsed += dt;
            while (_next < _items.Count && _items[_next].at <= elapsed)
            {
                var (at, tween, callback) = _items[_next];
                if (tween != null && !tween.Step(Math.Min(elapsed - at, tween.duration) - tween.elapsed)) return false;
                callback?.Invoke();
                _next++;
            }
            return _next == _items.Count && elapsed >= duration && Complete();
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> Running = new();

        public static Sequence Sequence(object target = null) => Add(new Sequence { target = target });

        internal static T Add<T>(T tween) where T : Tween
        {
            Running.Add(tween);
            return tween;
        }

        public static void Kill(object target) => Running.RemoveAll(t => ReferenceEquals(t.target, target));
        public static void KillAll() => Running.Clear();

        /// <summary>
        /// Tweens in this stub advance only when something calls DOTween.Update, whereas DOTween
        /// updates its tweens by itself every frame.
        /// </summary>
        public static void Update()
        {
            foreach (var t in Running.ToList().Where(Running.Contains))
            {
                if (t.target is UnityEngine.Object o && !o || t.Step(t.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime))
                    Running.Remove(t);
            }
        }
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, Action<float> onUpdate) =>
            DOTween.Add(new Tweener(null, duration, () => p => onUpdate(from + (to - from) * p)));

        public static Tweener DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true) =>
            DOTween.Add(new Tweener(null, delay, () => _ => { }) { onComplete = callback, ignoreTimeScale = ignoreTimeScale });
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        private static Tweener To(object target, float duration, Func<Action<float>> begin) =>
            DOTween.Add(new Tweener(target, duration, begin));

        public static void DOKill(this Component target) => DOTween.Kill(target);

        public static Tweener DOFade(this AudioSource source, float end, float duration) =>
            To(source, duration, () => { var s = source.volume; return p => source.volume = s + (end - s) * p; });

        public static Tweener DOFade(this Graphic graphic, float end, float duration) =>
            To(graphic, duration, () =>
            {
                var s = graphic.color.a;
                return p => graphic.color = graphic.color with { a = s + (end - s) * p };
            });

        public static Tweener DOColor(this SpriteRenderer renderer, Color end, float duration) =>
            To(renderer, duration, () => { var s = renderer.color; return p => renderer.color = s + (end - s) * p; });

        public static Tweener DOMove(this Transform transform, Vector3 end, float duration) =>
            To(transform, duration, () => { var s = transform.position; return p => transform.position = s + (end - s) * p; });

        public static Tweener DOScale(this Transform transform, float end, float duration) =>
            To(transform, duration, () => { var s = transform.localScale; return p => transform.localScale = s + (Vector3.one * end - s) * p; });

        public static Tweener DOLocalMoveY(this Transform transform, float end, float duration) =>
            To(transform, duration, () =>
            {
                var s = transform.localPosition.y;
                return p => transform.localPosition = transform.localPosition with { y = s + (end - s) * p };
            });
    }
}

namespace DG.Tweening.Core
{
    internal class Unused
    {
    }
}
