// Stand-in for DOTween (DG.Tweening, outside library, not rebuilt here): the members this project calls.
// A tween is plain state here; the player loop advances the running ones every frame ([2/8]).
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public abstract class Tween
    {
        // Length of one loop in seconds (a sequence: the sum of what was appended).
        internal float duration;
        // Loops to play; -1 plays forever.
        internal int loops = 1;
        internal bool autoKill = true;
        internal object target;
        // The sequence this tween was appended to; that sequence drives it from then on.
        internal Sequence owner;
        // False once killed.
        internal bool active = true;
        internal bool playing;
        internal bool backwards;
        // Time inside the current loop, 0..duration, and the loops already completed.
        internal float position;
        internal int completedLoops;

        internal bool AtStart => completedLoops == 0 && position <= 0f;
        internal bool AtEnd => loops >= 0 && completedLoops >= loops;

        public bool IsPlaying() => active && playing;

        public void PlayForward()
        {
            if (!active)
            {
                return;
            }
            backwards = false;
            if (!AtEnd)
            {
                playing = true;
            }
        }

        public void PlayBackwards()
        {
            if (!active)
            {
                return;
            }
            backwards = true;
            if (!AtStart)
            {
                playing = true;
            }
        }

        // Goes back to the start, writing the start values to the targets, and pauses.
        public void Rewind(bool includeDelay = true)
        {
            throw new NotImplementedException("[2/8]");
        }

        public void Kill()
        {
            active = false;
            playing = false;
            DOTween.running.Remove(this);
        }
    }

    public abstract class Tweener : Tween
    {
    }

    public sealed class Sequence : Tween
    {
        // Each appended tween with the time, from the sequence's start, at which it begins.
        internal readonly List<(float at, Tween tween)> children = new List<(float at, Tween tween)>();

        public Sequence Append(Tween tween)
        {
            DOTween.running.Remove(tween);
            tween.owner = this;
            tween.playing = false;
            children.Add((duration, tween));
            // Inside a sequence an endless tween plays once.
            duration += tween.duration * Math.Max(1, tween.loops);
            return this;
        }
    }

    public static class DOTween
    {
        // Tweens that the player loop advances, in creation order (tweens inside a sequence are not here).
        internal static readonly List<Tween> running = new List<Tween>();

        internal static T Start<T>(T tween) where T : Tween
        {
            tween.playing = true;
            running.Add(tween);
            return tween;
        }

        public static Sequence Sequence() => Start(new Sequence());
    }

    public static class TweenChaining
    {
        public static T SetAutoKill<T>(this T tween, bool autoKillOnCompletion) where T : Tween
        {
            tween.autoKill = autoKillOnCompletion;
            return tween;
        }

        public static T SetTarget<T>(this T tween, object target) where T : Tween
        {
            tween.target = target;
            return tween;
        }

        public static T SetLoops<T>(this T tween, int loops) where T : Tween
        {
            tween.loops = loops;
            return tween;
        }

        public static T Pause<T>(this T tween) where T : Tween
        {
            tween.playing = false;
            return tween;
        }
    }
}
