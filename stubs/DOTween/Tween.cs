// Stand-in for DOTween (DG.Tweening, outside library, not rebuilt here): the members this project calls.
// The player loop calls DOTween.StandInUpdate once a frame, which advances every playing tween and
// top-level sequence and writes the values in between through the setters.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public abstract class Tween
    {
        // Slack for the sum of frame times, so that 30 frames of 1/60 s end a 0.5 s tween.
        const float Epsilon = 1e-5f;

        // Length of one loop in seconds (a sequence: the sum of what was appended).
        internal float duration;
        // Loops to play (at least 1); -1 plays forever.
        internal int loops = 1;
        internal bool autoKill = true;
        internal object target;
        // The sequence this tween was appended to; that sequence drives it from then on.
        internal Sequence owner;
        // False once killed.
        internal bool active = true;
        internal bool playing;
        internal bool backwards;
        // The loop being played (0-based) and the time inside it, 0..duration. The end of the last
        // loop is (loops - 1, duration).
        internal int loop;
        internal float position;

        internal bool AtStart => loop == 0 && position <= 0f;
        internal bool AtEnd => loops >= 0 && loop >= loops - 1 && position >= duration;

        // Writes the values of time p inside one loop to the targets.
        internal abstract void Render(float p);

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
            if (!active)
            {
                return;
            }
            playing = false;
            if (owner == null && !TargetGone())
            {
                Goto(0, 0f);
            }
        }

        public void Kill()
        {
            active = false;
            playing = false;
            DOTween.running.Remove(this);
        }

        // A tween whose target is a destroyed engine object stops, as in DOTween's safe mode.
        internal bool TargetGone()
        {
            return target is UnityEngine.Object o && o == null;
        }

        internal void Goto(int newLoop, float p)
        {
            loop = newLoop;
            position = p;
            Render(p);
        }

        // Moves a top-level tween dt seconds in its direction.
        internal void Advance(float dt)
        {
            if (TargetGone())
            {
                Kill();
                return;
            }
            if (duration <= 0f)
            {
                Goto(backwards ? 0 : Math.Max(loops, 1) - 1, backwards ? 0f : duration);
                Stop();
                return;
            }
            float p = position + (backwards ? -dt : dt);
            if (!backwards)
            {
                while (p >= duration - Epsilon && (loops < 0 || loop < loops - 1))
                {
                    // The end of this loop, then the next one from its start (LoopType.Restart).
                    Render(duration);
                    loop++;
                    p = Math.Max(0f, p - duration);
                }
                if (p >= duration - Epsilon)
                {
                    Goto(loop, duration);
                    Stop();
                    return;
                }
            }
            else
            {
                while (p <= Epsilon && loop > 0)
                {
                    Render(0f);
                    loop--;
                    p = Math.Min(duration, p + duration);
                }
                if (p <= Epsilon)
                {
                    Goto(0, 0f);
                    Stop();
                    return;
                }
            }
            Goto(loop, p);
        }

        // Reached an end: completing forwards kills an auto-kill tween; otherwise it waits, paused.
        void Stop()
        {
            playing = false;
            if (!backwards && autoKill)
            {
                Kill();
            }
        }

        // Puts a tween inside a sequence at time t of its whole run (all its loops, an endless one
        // plays once) and writes its values if they changed.
        internal void Seek(float t)
        {
            if (!active)
            {
                return;
            }
            if (TargetGone())
            {
                Kill();
                return;
            }
            int n = Math.Max(loops, 1);
            int l = 0;
            float p = 0f;
            if (duration > 0f && t > 0f)
            {
                l = Math.Min((int)(t / duration), n - 1);
                p = Math.Min(t - l * duration, duration);
            }
            else if (t > 0f)
            {
                l = n - 1;
            }
            if (l != loop || p != position)
            {
                Goto(l, p);
            }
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

        // Children wholly after p go back to their start, latest first; then the others, in order, so
        // the one that holds p is written last. A child first read its start value when it is reached.
        internal override void Render(float p)
        {
            for (int i = children.Count - 1; i >= 0; i--)
            {
                if (p <= children[i].at)
                {
                    children[i].tween.Seek(0f);
                }
            }
            foreach (var (at, tween) in children)
            {
                if (p > at)
                {
                    tween.Seek(p - at);
                }
            }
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

        // Called by the stand-in player loop once a frame.
        internal static void StandInUpdate(float deltaTime)
        {
            foreach (Tween tween in running.ToArray())
            {
                if (tween.active && tween.playing && tween.owner == null)
                {
                    tween.Advance(deltaTime);
                }
            }
        }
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

        // 0 plays once, like 1; any negative number plays forever.
        public static T SetLoops<T>(this T tween, int loops) where T : Tween
        {
            tween.loops = loops < 0 ? -1 : Math.Max(loops, 1);
            return tween;
        }

        public static T Pause<T>(this T tween) where T : Tween
        {
            tween.playing = false;
            return tween;
        }
    }
}
