// Stand-in for DOTween's plugins (DG.Tweening.Plugins, outside library, not rebuilt here): the value
// tweener the shortcuts build; AnimationEvents imports this namespace.
using System;

namespace DG.Tweening.Plugins
{
    internal sealed class ValueTweener<T> : Tweener
    {
        internal readonly Func<T> getter;
        internal readonly Action<T> setter;
        internal readonly T endValue;
        // Unclamped interpolation from a to b at t (0..1 after easing).
        internal readonly Func<T, T, float, T> lerp;
        // Read through the getter when the tween first moves off its start.
        internal T startValue;
        internal bool started;

        internal ValueTweener(Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, object target)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
            this.target = target;
        }

        // DOTween's default ease, OutQuad: fast at first, slowing to the end value. A tween of no
        // length always shows its end value.
        internal override void Render(float p)
        {
            if (!started)
            {
                if (p <= 0f && duration > 0f)
                {
                    return;
                }
                startValue = getter();
                started = true;
            }
            float t = duration > 0f ? p / duration : 1f;
            setter(lerp(startValue, endValue, t * (2f - t)));
        }
    }
}
