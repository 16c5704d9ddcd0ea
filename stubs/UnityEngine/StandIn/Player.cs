// Stand-in only (not Unity API): Unity's player loop. Frame() runs pending Starts, Updates,
// coroutines, tweens, LateUpdates, end-of-frame coroutines and deferred destroys, and pumps a
// single-threaded SynchronizationContext so that every await resumes on the player thread.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.StandIn
{
    public static class Player
    {
        sealed class PlayerContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            internal int asyncVoidRunning;

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == thread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { d(s); done.Set(); }, state);
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
            public override void OperationStarted() => Interlocked.Increment(ref asyncVoidRunning);
            public override void OperationCompleted() => Interlocked.Decrement(ref asyncVoidRunning);

            internal void Pump()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
                {
                    try
                    {
                        item.Item1(item.Item2);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        static readonly PlayerContext context = new PlayerContext();
        static Thread thread;
        static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object, float)> destroys = new List<(Object, float)>();
        static readonly List<Task> tracked = new List<Task>();

        /// <summary>Makes the calling thread the player thread, with the player's SynchronizationContext.</summary>
        public static void Install()
        {
            thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>Registers in-flight work that Wait() waits for.</summary>
        public static void Track(Task task)
        {
            lock (tracked)
            {
                tracked.Add(task);
            }
        }

        internal static void Enabled(MonoBehaviour behaviour)
        {
            if (!live.Contains(behaviour))
            {
                live.Add(behaviour);
            }
        }

        internal static void DestroyLater(Object obj, float delay)
        {
            if (obj != null)
            {
                destroys.Add((obj, Time.time + delay));
            }
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            if (thread != Thread.CurrentThread)
            {
                Install();
            }
            // Destroys asked for between frames (by the host's input) are done before this frame.
            DestroyDue();
            context.Pump();
            live.RemoveAll(b => b == null || !b.enableSent);
            foreach (var behaviour in live.ToArray())
            {
                if (!behaviour.started && behaviour.isActiveAndEnabled)
                {
                    behaviour.started = true;
                    Messages.Send(behaviour, "Start");
                }
            }
            // This loop sends no FixedUpdate or OnGUI, both of which Unity's player loop sends.
            Send("Update");
            context.Pump();
            Animation.StandInUpdate(Time.deltaTime);
            RunCoroutines(false);
            DG.Tweening.DOTween.StandInUpdate(Time.deltaTime);
            Send("LateUpdate");
            RunCoroutines(true);
            DestroyDue();
            // Game time moves only here, by Time.deltaTime per Frame call, however much wall-clock
            // time passes between calls, whereas Unity's Time.time follows the real clock.
            Time.time += Time.deltaTime;
            Time.frameCount++;
        }

        static void DestroyDue()
        {
            var due = destroys.FindAll(d => d.Item2 <= Time.time);
            destroys.RemoveAll(d => d.Item2 <= Time.time);
            foreach (var (obj, _) in due)
            {
                Messages.DestroyNow(obj);
            }
        }

        static void Send(string message)
        {
            foreach (var behaviour in live.ToArray())
            {
                if (behaviour.started && behaviour.isActiveAndEnabled && Messages.Find(behaviour.GetType(), message) != null)
                {
                    Messages.Send(behaviour, message);
                }
            }
        }

        /// <summary>True while async work is pending: tracked tasks, async void methods, queued continuations.</summary>
        public static bool Busy
        {
            get
            {
                lock (tracked)
                {
                    tracked.RemoveAll(t => t.IsCompleted);
                    return tracked.Count > 0 || context.asyncVoidRunning > 0 || !context.queue.IsEmpty;
                }
            }
        }

        /// <summary>Runs frames until no async work is pending, for at most the given wall-clock time.</summary>
        public static bool Wait(double maxSeconds = 60)
        {
            var clock = Stopwatch.StartNew();
            int idle = 0;
            while (clock.Elapsed.TotalSeconds < maxSeconds)
            {
                Frame();
                if (Busy)
                {
                    idle = 0;
                    Thread.Sleep(1);
                }
                else if (++idle >= 3)
                {
                    return true;
                }
            }
            return false;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutine.stack.Push(routine);
            Step(coroutine);
            if (!coroutine.done)
            {
                coroutines.Add(coroutine);
            }
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var coroutine in coroutines)
            {
                if (coroutine.owner == owner && (routine == null || coroutine.routine == routine))
                {
                    coroutine.stopped = true;
                }
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var coroutine in coroutines.ToArray())
            {
                if (coroutine.owner == null || !coroutine.owner.gameObject.activeInHierarchy)
                {
                    coroutine.stopped = true;
                }
                bool endWait = coroutine.waitingFor is WaitForEndOfFrame;
                if (!coroutine.stopped && endWait == endOfFrame && (endWait || coroutine.stepFrame < Time.frameCount) && Ready(coroutine))
                {
                    Step(coroutine);
                }
                if (coroutine.stopped || coroutine.done)
                {
                    coroutines.Remove(coroutine);
                }
            }
        }

        static bool Ready(Coroutine coroutine)
        {
            switch (coroutine.waitingFor)
            {
                case WaitForSeconds _:
                    return Time.time >= coroutine.resumeTime;
                case AsyncOperation operation:
                    return operation.isDone;
                case CustomYieldInstruction instruction:
                    return !instruction.keepWaiting;
                case Coroutine other:
                    return other.done || other.stopped;
                default:
                    return true;
            }
        }

        /// <summary>Runs the coroutine to its next yield; nested enumerators run at once.</summary>
        static void Step(Coroutine coroutine)
        {
            coroutine.stepFrame = Time.frameCount;
            while (coroutine.stack.Count > 0 && !coroutine.stopped)
            {
                var top = coroutine.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    coroutine.stopped = true;
                    return;
                }
                if (!more)
                {
                    coroutine.stack.Pop();
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    coroutine.stack.Push(nested);
                    continue;
                }
                coroutine.waitingFor = current;
                if (current is WaitForSeconds wait)
                {
                    coroutine.resumeTime = Time.time + wait.seconds;
                }
                return;
            }
            coroutine.done = true;
        }
    }
}
