// Stand-in for DOTween's shortcut extensions (DG.Tweening, outside library, not rebuilt here): the
// ones this project calls, each a tween of one value between the value found when it first runs and
// the end value.
using System;
using DG.Tweening.Plugins;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return DOTween.Start(new ValueTweener<float>(
                () => target.localPosition.x,
                x =>
                {
                    var p = target.localPosition;
                    p.x = x;
                    target.localPosition = p;
                },
                endValue, duration, Mathf.LerpUnclamped, target));
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.Start(new ValueTweener<Color>(() => target.color, c => target.color = c, endValue, duration, Color.LerpUnclamped, target));
        }
    }
}
