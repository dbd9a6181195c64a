// Stand-in for DOTween (DG.Tweening): sequences of moves, scales, intervals and callbacks,
// advanced each frame by the engine stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// This stub has no Incremental loop type, which DOTween offers beside Restart and Yoyo.
    /// </summary>
    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal float elapsed;
        internal virtual bool TargetGone => false;
        internal float Length => duration * loops;

        // Runs for dt; returns the time left over once it has ended, or a negative number.
        internal float Advance(float dt)
        {
            elapsed += dt;
            var left = elapsed - Length;
            var t = Math.Min(elapsed, Length);
            var loop = duration > 0 ? Math.Min((int)(t / duration), loops - 1) : 0;
            var fraction = duration > 0 ? Math.Min((t - loop * duration) / duration, 1) : 1;
            Apply(loopType == LoopType.Yoyo && loop % 2 == 1 ? 1 - fraction : fraction);
            return left;
        }

        internal abstract void Apply(float fraction);
    }

    public class Tweener : Tween
    {
        readonly Transform target;
        readonly Func<Transform, Vector3> get;
        readonly Action<Transform, Vector3> set;
        readonly Vector3 to;
        Vector3? from;

        internal Tweener(Transform target, Vector3 to, float duration, Func<Transform, Vector3> get, Action<Transform, Vector3> set)
        {
            (this.target, this.to, this.duration, this.get, this.set) = (target, to, duration, get, set);
            DOTween.running.Add(this);
        }

        internal override bool TargetGone => !target;

        /// <summary>
        /// Values move linearly with time here, while a DOTween tweener eases with OutQuad unless
        /// another ease is set.
        /// </summary>
        internal override void Apply(float fraction)
        {
            from ??= get(target);
            set(target, from.Value + (to - from.Value) * fraction);
        }

        /// <summary>
        /// A loop count of -1 means endless in DOTween but not here: Length turns negative, so the
        /// first Advance reports the tween as ended.
        /// </summary>
        public Tweener SetLoops(int loops, LoopType loopType)
        {
            (this.loops, this.loopType) = (loops, loopType);
            return this;
        }
    }

    public class Sequence : Tween
    {
        readonly List<(Tween tween, float interval, TweenCallback callback)> steps = new List<(Tween, float, TweenCallback)>();
        int index;
        float stepTime;

        internal override bool TargetGone => steps.Skip(index).Any(s => s.tween != null && s.tween.TargetGone);

        public Sequence Append(Tween t)
        {
            DOTween.running.Remove(t);
            steps.Add((t, 0, null));
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            steps.Add((null, interval, null));
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            steps.Add((null, 0, callback));
            return this;
        }

        internal bool Done => index >= steps.Count;

        internal void Run(float dt)
        {
            while (index < steps.Count)
            {
                var (tween, interval, callback) = steps[index];
                if (callback != null)
                {
                    index++;
                    callback();
                    continue;
                }
                if (tween != null)
                {
                    dt = tween.Advance(dt);
                    if (dt < 0) return;
                }
                else
                {
                    stepTime += dt;
                    if (stepTime < interval - 1e-4f) return;
                    dt = stepTime - interval;
                    stepTime = 0;
                }
                index++;
            }
        }

        internal override void Apply(float fraction) { }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> running = new List<Tween>();

        public static Sequence Sequence()
        {
            var s = new Sequence();
            running.Add(s);
            return s;
        }

        internal static void Clear() => running.Clear();

        // A tween whose target was destroyed is dropped, with its sequence.
        internal static void Step(float dt)
        {
            foreach (var t in running.ToList())
            {
                if (t.TargetGone)
                    running.Remove(t);
                else if (t is Sequence s)
                {
                    s.Run(dt);
                    if (s.Done) running.Remove(s);
                }
                else if (t.Advance(dt) >= 0)
                    running.Remove(t);
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 to, float duration) =>
            new Tweener(target, to, duration, t => t.position, (t, v) => t.position = v);

        public static Tweener DOScale(this Transform target, Vector3 to, float duration) =>
            new Tweener(target, to, duration, t => t.localScale, (t, v) => t.localScale = v);
    }
}
