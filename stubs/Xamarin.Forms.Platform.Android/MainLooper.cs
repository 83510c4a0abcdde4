// Stand-in for the Android main thread's message loop that Xamarin.Forms.Platform.Android posts
// to: one queue of work, each item due at a time, run by whoever plays the phone (the host
// program) on the thread that prepared it. That thread's SynchronizationContext posts here too,
// so awaits on the main thread come back to it, as they do on Android.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    public static class MainLooper
    {
        static readonly object gate = new object();
        static readonly List<(TimeSpan Due, long Order, Action Action)> queue = new List<(TimeSpan, long, Action)>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static long order;
        static Thread thread;

        public static bool IsPrepared => thread != null;
        public static bool IsMainThread => Thread.CurrentThread == thread;

        // Makes the calling thread the main thread.
        public static void Prepare()
        {
            thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LooperContext());
        }

        public static void Post(Action action) => PostDelayed(action, TimeSpan.Zero);

        public static void PostDelayed(Action action, TimeSpan delay)
        {
            lock (gate)
            {
                queue.Add((clock.Elapsed + delay, order++, action));
                Monitor.PulseAll(gate);
            }
        }

        // Runs the work as it falls due, for the given time (zero: only what is due now, and what
        // that posts for now). Returns how many items ran. An item's exception is thrown from here;
        // the rest of the queue stays.
        public static int Run(TimeSpan time)
        {
            var end = clock.Elapsed + time;
            int ran = 0;
            while (true)
            {
                Action next;
                lock (gate)
                {
                    var now = clock.Elapsed;
                    var due = queue.Where(i => i.Due <= now).OrderBy(i => i.Due).ThenBy(i => i.Order).ToList();
                    if (due.Count == 0)
                    {
                        if (now >= end) return ran;
                        var wake = queue.Count == 0 ? end : new[] { end, queue.Min(i => i.Due) }.Min();
                        Monitor.Wait(gate, wake - now + TimeSpan.FromMilliseconds(1));
                        continue;
                    }
                    queue.Remove(due[0]);
                    next = due[0].Action;
                }
                ran++;
                next();
            }
        }

        sealed class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLooper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    MainLooper.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
