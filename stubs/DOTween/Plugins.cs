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
        // Read through the getter when the tween first runs.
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
    }
}
