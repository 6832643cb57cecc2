// Stand-in for the Android main thread (Looper.MainLooper): one dedicated thread running a message loop, with a SynchronizationContext so `await` in UI code returns to it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.Standin
{
    internal sealed class UiLoop : SynchronizationContext
    {
        sealed class Item
        {
            public long Due;
            public long Seq;
            public Action Action;
            public object Token;
        }

        static readonly object startGate = new object();
        static UiLoop main;
        readonly object gate = new object();
        readonly List<Item> queue = new List<Item>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        Thread thread;
        long seq;
        bool running;

        internal static UiLoop Main
        {
            get
            {
                lock (startGate)
                {
                    if (main == null)
                    {
                        var loop = new UiLoop();
                        loop.thread = new Thread(loop.Run) { IsBackground = true, Name = "main" };
                        loop.thread.Start();
                        main = loop;
                    }
                    return main;
                }
            }
        }

        internal bool IsCurrent => Thread.CurrentThread == thread;

        internal void Enqueue(Action action, long delayMs = 0, object token = null)
        {
            lock (gate)
            {
                queue.Add(new Item { Due = clock.ElapsedMilliseconds + Math.Max(0, delayMs), Seq = seq++, Action = action, Token = token });
                Monitor.PulseAll(gate);
            }
        }

        internal void Remove(object token)
        {
            lock (gate)
            {
                queue.RemoveAll(i => token == null || i.Token == token);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        // Runs the action on the UI thread and waits for it; exceptions reach the caller.
        internal void Invoke(Action action)
        {
            if (IsCurrent)
            {
                action();
                return;
            }
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
        }

        // Waits until nothing is running and nothing is due within horizonMs; false on time-out.
        internal bool WaitIdle(int horizonMs, int timeoutMs)
        {
            if (IsCurrent)
            {
                return true;
            }
            var limit = clock.ElapsedMilliseconds + timeoutMs;
            lock (gate)
            {
                while (true)
                {
                    var now = clock.ElapsedMilliseconds;
                    if (!running && !queue.Exists(i => i.Due <= now + horizonMs))
                    {
                        return true;
                    }
                    if (now >= limit)
                    {
                        return false;
                    }
                    Monitor.Wait(gate, 10);
                }
            }
        }

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Item next;
                lock (gate)
                {
                    running = false;
                    while (true)
                    {
                        next = null;
                        foreach (var i in queue)
                        {
                            if (next == null || i.Due < next.Due || (i.Due == next.Due && i.Seq < next.Seq))
                            {
                                next = i;
                            }
                        }
                        var now = clock.ElapsedMilliseconds;
                        if (next != null && next.Due <= now)
                        {
                            break;
                        }
                        Monitor.Wait(gate, next == null ? 100 : (int)Math.Min(100, next.Due - now));
                    }
                    queue.Remove(next);
                    running = true;
                }
                try
                {
                    next.Action();
                }
                catch (Exception e)
                {
                    // An exception from a queued action is reported and the loop carries on, where
                    // an uncaught exception on Android's main thread ends the app.
                    Host.ReportError(e);
                }
                if (Current != this)
                {
                    SetSynchronizationContext(this);
                }
            }
        }
    }
}
