// Stand-in for DOTween (DG.Tweening): tweens advance each frame by Time.deltaTime from a hidden
// component, apply their value, honour delays, loops and sequences, fire OnComplete once at the end,
// and are killed (without OnComplete) by DOKill or when their target is destroyed.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal TweenCallback onComplete;
        internal bool killed, completed;
        internal bool inSequence;
        public bool active => !killed && !completed;

        internal abstract float Duration { get; }
        /// <summary>Moves the tween to local time t (delay excluded); returns true when it has ended.</summary>
        internal abstract bool Goto(float t);
        internal float elapsed;

        /// <summary>Advances by dt; returns true when the tween has finished.</summary>
        internal bool Advance(float dt)
        {
            if (killed) return true;
            if (target is UnityEngine.Object o && !o) { killed = true; return true; }
            elapsed += dt;
            if (elapsed < delay) return false;
            if (Goto(elapsed - delay))
            {
                completed = true;
                onComplete?.Invoke();
                return true;
            }
            return false;
        }

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete) { Goto(float.MaxValue); completed = true; onComplete?.Invoke(); }
            killed = true;
        }
    }

    public class Tweener : Tween
    {
        readonly Func<float, object> getter;
        readonly Action<float, object> setter;
        readonly float duration;
        object start;

        /// <summary>setter(p, start) applies progress p in [0, 1] from the start value read by getter.</summary>
        internal Tweener(object target, float duration, Func<float, object> getter, Action<float, object> setter)
        {
            this.target = target;
            this.duration = duration;
            this.getter = getter;
            this.setter = setter;
        }

        internal override float Duration => duration * loops;

        internal override bool Goto(float t)
        {
            if (start == null) start = getter(0);
            int loop = duration <= 0 ? loops - 1 : Math.Min((int)(t / duration), loops - 1);
            float local = duration <= 0 ? 1 : Mathf.Clamp01((t - loop * duration) / duration);
            bool ended = t >= duration * loops;
            if (ended) local = 1;
            bool backwards = loopType == LoopType.Yoyo && loop % 2 == 1;
            // DOTween's default ease, OutQuad.
            float p = local * (2 - local);
            setter(backwards ? 1 - p : p, start);
            return ended;
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(Tween tween, float at)> items = new List<(Tween, float)>();
        float length;

        /// <summary>
        /// A sequence's own loops and loop type are ignored in this stub, since Duration and Goto
        /// cover one pass, while DOTween repeats a looped sequence.
        /// </summary>
        internal override float Duration => length;

        public Sequence Append(Tween t)
        {
            DOTween.Remove(t);
            t.inSequence = true;
            items.Add((t, length));
            length += t.delay + t.Duration;
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            length += interval;
            return this;
        }

        internal override bool Goto(float t)
        {
            foreach (var (tween, at) in items)
            {
                if (tween.active && t >= at)
                {
                    float local = t - at;
                    tween.Advance(local - tween.elapsed);
                }
            }
            return t >= length;
        }
    }

    /// <summary>The hidden component that runs all tweens each frame.</summary>
    class DOTweenComponent : MonoBehaviour
    {
        void Update() => DOTween.Update(Time.deltaTime);
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent runner;

        internal static T Add<T>(T tween) where T : Tween
        {
            if (!runner)
            {
                tweens.Clear();
                var go = new GameObject("[DOTween]");
                runner = go.AddComponent<DOTweenComponent>();
            }
            tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween t) => tweens.Remove(t);

        internal static void Update(float dt)
        {
            foreach (var t in tweens.ToArray())
            {
                if (t.Advance(dt)) tweens.Remove(t);
            }
        }

        public static Sequence Sequence() => Add(new Sequence());

        public static int Kill(object target, bool complete = false)
        {
            int count = 0;
            foreach (var t in tweens.ToArray())
            {
                if (ReferenceEquals(t.target, target) && t.active)
                {
                    t.Kill(complete);
                    tweens.Remove(t);
                    count++;
                }
            }
            return count;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        /// <summary>
        /// Loops below 1 become 1 in this stub, so SetLoops(-1) plays once, whereas DOTween treats
        /// -1 as looping forever.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween { t.loops = Math.Max(1, loops); t.loopType = loopType; return t; }
    }

    public static class ShortcutExtensions
    {
        static Tweener Vector(object target, float duration, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> end) =>
            DOTween.Add(new Tweener(target, duration, _ => get(), (p, s) => { var a = (Vector3)s; set(a + (end(a) - a) * p); }));

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            Vector(t, duration, () => t.localScale, v => t.localScale = v, _ => endValue);

        public static Tweener DOScale(this Transform t, float endValue, float duration) => t.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration) =>
            Vector(t, duration, () => t.position, v => t.position = v, _ => endValue);

        public static Tweener DOMoveY(this Transform t, float endValue, float duration) =>
            Vector(t, duration, () => t.position, v => t.position = new Vector3(t.position.x, v.y, t.position.z), a => new Vector3(a.x, endValue, a.z));

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration) =>
            Vector(t, duration, () => t.localPosition, v => t.localPosition = v, _ => endValue);

        /// <summary>Rotates the shortest way to the end angles (RotateMode.Fast).</summary>
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Vector(t, duration, () => t.eulerAngles, v => t.eulerAngles = v, a => new Vector3(Near(a.x, endValue.x), Near(a.y, endValue.y), Near(a.z, endValue.z)));

        static float Near(float from, float to)
        {
            float d = (to - from) % 360;
            if (d > 180) d -= 360;
            if (d < -180) d += 360;
            return from + d;
        }

        public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration) =>
            Vector(t, duration, () => t.anchoredPosition, v => t.anchoredPosition = new Vector2(t.anchoredPosition.x, v.y), a => new Vector3(a.x, endValue, 0));

        public static Tweener DOFade(this Graphic g, float endValue, float duration) =>
            DOTween.Add(new Tweener(g, duration, _ => g.color.a, (p, s) => { var c = g.color; var a = (float)s; g.color = new Color(c.r, c.g, c.b, a + (endValue - a) * p); }));

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
