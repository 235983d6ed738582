// Stand-in for the DG.Tweening tween package: a small working tween engine with only the calls
// that the game's scripts make. Values move each frame with their ease, delay and loops; the
// Engine stand-in's frame advances them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        OutQuad,
        Linear,
        InOutElastic,
        OutBack
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public enum RotateMode
    {
        /// <summary>Turns the short way to the end angle.</summary>
        Fast,

        /// <summary>Turns the whole amount.</summary>
        FastBeyond360
    }

    /// <summary>
    /// Waits its delay, then reads its start value from the target and calls OnStart; each frame
    /// sets the target to the eased fraction of the way; the last step sets the exact end value and
    /// calls OnComplete once, after all loops.
    /// </summary>
    public class Tween
    {
        internal object target;
        internal Func<float[]> getter;
        internal Action<float[]> setter;
        internal float[] value;
        internal float duration;
        internal bool shortestTurn;

        /// <summary>The values at a fraction of the way; a straight line unless set.</summary>
        internal Func<float[], float[], float, float[]> blend = (from, to, p) => from.Select((f, i) => f * (1 - p) + to[i] * p).ToArray();

        private float delay;
        private double time;
        private bool begun;
        private Ease ease = Ease.OutQuad;
        private bool relative;
        private bool unscaled;
        private int loops = 1;
        private LoopType loopType;
        private TweenCallback onStart;
        private TweenCallback onComplete;
        private float[] from;
        private float[] to;

        public Tween SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        public Tween SetDelay(float delay)
        {
            this.delay = delay;
            return this;
        }

        /// <summary>The end becomes the start plus the given value.</summary>
        public Tween SetRelative()
        {
            relative = true;
            return this;
        }

        /// <summary>-1 loops for ever.</summary>
        public Tween SetLoops(int loops, LoopType loopType = LoopType.Restart)
        {
            this.loops = loops;
            this.loopType = loopType;
            return this;
        }

        /// <summary>True runs on unscaled time, so the tween moves while the game is paused.</summary>
        public Tween SetUpdate(bool isIndependentUpdate)
        {
            unscaled = isIndependentUpdate;
            return this;
        }

        public Tween OnStart(TweenCallback action)
        {
            onStart = action;
            return this;
        }

        public Tween OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }

        /// <summary>Advances the tween; false once it has ended.</summary>
        internal bool Step(float scaledTime, float unscaledTime)
        {
            if (target is UnityEngine.Object obj && obj == null)
            {
                return false;
            }
            float dt = unscaled ? unscaledTime : scaledTime;
            if (!begun)
            {
                delay -= dt;
                if (delay > 1e-5)
                {
                    return true;
                }
                begun = true;
                time = Math.Max(0, -delay);
                Begin();
                onStart?.Invoke();
            }
            else
            {
                time += dt;
            }
            if (duration <= 0 || (loops >= 0 && time >= loops * (double)duration - 1e-5))
            {
                Apply(loopType == LoopType.Yoyo && loops % 2 == 0 ? 0 : 1);
                onComplete?.Invoke();
                return false;
            }
            int loop = (int)(time / duration);
            float fraction = (float)(time / duration - loop);
            Apply(Eased(loopType == LoopType.Yoyo && loop % 2 == 1 ? 1 - fraction : fraction));
            return true;
        }

        internal void Complete()
        {
            if (!begun)
            {
                Begin();
            }
            Apply(1);
            onComplete?.Invoke();
        }

        private void Begin()
        {
            if (getter == null)
            {
                return;
            }
            from = getter();
            to = relative ? from.Select((f, i) => f + value[i]).ToArray() : value;
            if (shortestTurn)
            {
                float turn = ((to[0] - from[0]) % 360 + 540) % 360 - 180;
                to = new[] { from[0] + turn };
            }
        }

        private void Apply(float p)
        {
            setter?.Invoke(blend(from, to, p));
        }

        private float Eased(float f)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return f;
                case Ease.OutBack:
                    const float overshoot = 1.70158f;
                    return (f - 1) * (f - 1) * ((overshoot + 1) * (f - 1) + overshoot) + 1;
                case Ease.InOutElastic:
                    if (f <= 0 || f >= 1)
                    {
                        return f <= 0 ? 0 : 1;
                    }
                    double wave = Math.Sin((20 * f - 11.125) * 2 * Math.PI / 4.5);
                    return (float)(f < 0.5
                        ? -Math.Pow(2, 20 * f - 10) * wave / 2
                        : Math.Pow(2, -20 * f + 10) * wave / 2 + 1);
                default:
                    return f * (2 - f);
            }
        }
    }

    /// <summary>The running tweens, advanced by the Engine stand-in's frame.</summary>
    internal static class TweenRunner
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        internal static Tween Add(object target, Func<float[]> getter, Action<float[]> setter, float[] value, float duration)
        {
            var tween = new Tween { target = target, getter = getter, setter = setter, value = value, duration = duration };
            tweens.Add(tween);
            return tween;
        }

        internal static void Step(float scaledTime, float unscaledTime)
        {
            foreach (Tween tween in tweens.ToList())
            {
                if (tweens.Contains(tween) && !tween.Step(scaledTime, unscaledTime))
                {
                    tweens.Remove(tween);
                }
            }
        }

        internal static void Kill(object target, bool complete)
        {
            foreach (Tween tween in tweens.Where(t => t.target == target).ToList())
            {
                tweens.Remove(tween);
                if (complete)
                {
                    tween.Complete();
                }
            }
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls back after the delay, by default on unscaled time.</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            return TweenRunner.Add(null, null, null, null, 0).SetDelay(delay).SetUpdate(ignoreTimeScale).OnComplete(callback);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOMove(this Transform t, Vector3 end, float duration) =>
            TweenRunner.Add(t, () => Values(t.position), v => t.position = new Vector3(v[0], v[1], v[2]), Values(end), duration);

        public static Tween DOMoveX(this Transform t, float end, float duration) =>
            TweenRunner.Add(t, () => new[] { t.position.x }, v => t.position = new Vector3(v[0], t.position.y, t.position.z), new[] { end }, duration);

        public static Tween DOMoveY(this Transform t, float end, float duration) =>
            TweenRunner.Add(t, () => new[] { t.position.y }, v => t.position = new Vector3(t.position.x, v[0], t.position.z), new[] { end }, duration);

        public static Tween DOLocalMove(this Transform t, Vector3 end, float duration) =>
            TweenRunner.Add(t, () => Values(t.localPosition), v => t.localPosition = new Vector3(v[0], v[1], v[2]), Values(end), duration);

        public static Tween DORotate(this Transform t, Vector3 end, float duration, RotateMode mode = RotateMode.Fast)
        {
            // This stub tweens only the z angle, through the transform's angle, and ignores the x
            // and y of end, while DOTween's DORotate turns all three axes.
            Tween tween = TweenRunner.Add(t, () => new[] { t.angle }, v => t.angle = v[0], new[] { end.z }, duration);
            tween.shortestTurn = mode == RotateMode.Fast;
            return tween;
        }

        public static Tween DOLocalRotate(this Transform t, Vector3 end, float duration, RotateMode mode = RotateMode.Fast)
        {
            // Writing Vector3(0, 0, v) sets the local x and y angles to zero in this stub;
            // DOTween's DOLocalRotate tweens every axis toward end.
            Tween tween = TweenRunner.Add(t, () => new[] { t.localEulerAngles.z }, v => t.localEulerAngles = new Vector3(0, 0, v[0]), new[] { end.z }, duration);
            tween.shortestTurn = mode == RotateMode.Fast;
            return tween;
        }

        public static Tween DOScale(this Transform t, Vector3 end, float duration) =>
            TweenRunner.Add(t, () => Values(t.localScale), v => t.localScale = new Vector3(v[0], v[1], v[2]), Values(end), duration);

        public static Tween DOScale(this Transform t, float end, float duration) => t.DOScale(new Vector3(end, end, end), duration);

        /// <summary>
        /// Shakes the scale around its start by up to punch, vibrato times, dying away to end on the
        /// start; the elasticity is taken as 1.
        /// </summary>
        public static Tween DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            Tween tween = t.DOScale(punch, duration);
            tween.blend = (from, to, p) => from.Select((f, i) =>
                f + to[i] * (float)Math.Sin(p * vibrato * Math.PI) * (1 - p)).ToArray();
            return tween;
        }

        /// <summary>
        /// In this stub DOKill returns nothing, unlike DOTween's DOKill, which returns the number
        /// of tweens it killed.
        /// </summary>
        public static void DOKill(this Component target, bool complete = false) => TweenRunner.Kill(target, complete);

        public static void DOKill(this Material target, bool complete = false) => TweenRunner.Kill(target, complete);

        public static Tween DOFade(this Graphic g, float end, float duration) =>
            TweenRunner.Add(g, () => new[] { g.color.a }, v => g.color = new Color(g.color.r, g.color.g, g.color.b, v[0]), new[] { end }, duration);

        public static Tween DOColor(this Graphic g, Color end, float duration) =>
            TweenRunner.Add(g, () => Values(g.color), v => g.color = new Color(v[0], v[1], v[2], v[3]), Values(end), duration);

        public static Tween DOFillAmount(this Image image, float end, float duration) =>
            TweenRunner.Add(image, () => new[] { image.fillAmount }, v => image.fillAmount = v[0], new[] { end }, duration);

        public static Tween DOFade(this SpriteRenderer r, float end, float duration) =>
            TweenRunner.Add(r, () => new[] { r.color.a }, v => r.color = new Color(r.color.r, r.color.g, r.color.b, v[0]), new[] { end }, duration);

        public static Tween DOFade(this Material m, float end, float duration) =>
            TweenRunner.Add(m, () => new[] { m.color.a }, v => m.color = new Color(m.color.r, m.color.g, m.color.b, v[0]), new[] { end }, duration);

        /// <summary>
        /// In this stub the whole color is set each frame, so a second color tween on the same
        /// material overwrites this one; DOTween's DOBlendableColor adds its change to other
        /// blendable tweens instead.
        /// </summary>
        public static Tween DOBlendableColor(this Material m, Color end, float duration) =>
            TweenRunner.Add(m, () => Values(m.color), v => m.color = new Color(v[0], v[1], v[2], v[3]), Values(end), duration);

        private static float[] Values(Vector3 v) => new[] { v.x, v.y, v.z };

        private static float[] Values(Color c) => new[] { c.r, c.g, c.b, c.a };
    }
}
