// Stand-in for Android's main thread (Looper/MessageQueue): one UI thread with a SynchronizationContext, plus the
// bookkeeping that tells the device when the app is idle.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Android.Host
{
    /// <summary>
    /// The device's UI thread. Every message runs inside a task of <see cref="Scheduler"/>, so a task the app starts
    /// with <c>new Task(...).Start()</c> or <c>Task.Factory.StartNew</c> goes to the thread pool (as on Android) but is
    /// counted, and async void work it begins there is counted through <see cref="BackgroundContext"/>.
    /// The app is idle when <see cref="Busy"/> is 0: no queued message, no running one, no async void method in flight
    /// and no counted background work.
    /// </summary>
    internal sealed class UiLoop : SynchronizationContext
    {
        readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        readonly AutoResetEvent signal = new AutoResetEvent(false);
        readonly Thread thread;
        readonly Action<Exception> onCrash;
        volatile bool stopped;
        int busy;

        internal DeviceScheduler Scheduler { get; }
        internal BackgroundContext Background { get; }
        internal int Busy => Volatile.Read(ref busy);
        internal bool IsUiThread => Thread.CurrentThread == thread;

        internal UiLoop(Action<Exception> onCrash)
        {
            this.onCrash = onCrash;
            Scheduler = new DeviceScheduler(this);
            Background = new BackgroundContext(this);
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        internal void Enter() => Interlocked.Increment(ref busy);
        internal void Leave() => Interlocked.Decrement(ref busy);
        internal void Crash(Exception e) => onCrash(e);

        void Run()
        {
            SetSynchronizationContext(this);
            while (!stopped)
            {
                if (!queue.TryDequeue(out var action)) { signal.WaitOne(100); continue; }
                try
                {
                    var task = new Task(action);
                    task.RunSynchronously(Scheduler);
                    if (task.IsFaulted) onCrash(task.Exception.InnerException);
                }
                finally { Leave(); }
            }
        }

        internal void Post(Action action)
        {
            if (stopped) return;
            Enter();
            queue.Enqueue(action);
            signal.Set();
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsUiThread) { d(state); return; }
            Invoke(() => d(state), Timeout.InfiniteTimeSpan);
        }

        /// <summary>Runs the action on the UI thread and waits for it; false when it did not finish in time.</summary>
        internal bool Invoke(Action action, TimeSpan timeout)
        {
            if (IsUiThread) { action(); return true; }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            if (!done.Wait(timeout)) return false;
            if (error != null) throw error;
            return true;
        }

        public override void OperationStarted() => Enter();
        public override void OperationCompleted() => Leave();
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Waits until the app stays idle for a short moment; false on timeout.</summary>
        internal bool WaitIdle(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            DateTime? idleSince = null;
            while (DateTime.UtcNow < end)
            {
                if (Busy <= 0)
                {
                    idleSince ??= DateTime.UtcNow;
                    if (DateTime.UtcNow - idleSince.Value >= TimeSpan.FromMilliseconds(60)) return true;
                }
                else idleSince = null;
                Thread.Sleep(10);
            }
            return Busy <= 0;
        }

        internal void Stop()
        {
            stopped = true;
            signal.Set();
            if (!IsUiThread) thread.Join(TimeSpan.FromSeconds(5));
        }
    }

    /// <summary>Runs the UI loop's messages inline on the UI thread and the tasks the app starts on the thread pool, counted.</summary>
    internal sealed class DeviceScheduler : TaskScheduler
    {
        readonly UiLoop loop;
        internal DeviceScheduler(UiLoop loop) { this.loop = loop; }

        protected override void QueueTask(Task task)
        {
            loop.Enter();
            ThreadPool.UnsafeQueueUserWorkItem(_ =>
            {
                var previous = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(loop.Background);
                try { TryExecuteTask(task); }
                finally { SynchronizationContext.SetSynchronizationContext(previous); loop.Leave(); }
            }, null);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
            => !taskWasPreviouslyQueued && TryExecuteTask(task);

        protected override IEnumerable<Task> GetScheduledTasks() => Array.Empty<Task>();
    }

    /// <summary>The context of app work running on the thread pool: continuations stay on the pool, and are counted.</summary>
    internal sealed class BackgroundContext : SynchronizationContext
    {
        readonly UiLoop loop;
        internal BackgroundContext(UiLoop loop) { this.loop = loop; }

        public override void Post(SendOrPostCallback d, object state)
        {
            loop.Enter();
            ThreadPool.UnsafeQueueUserWorkItem(_ =>
            {
                var previous = Current;
                SetSynchronizationContext(this);
                try { d(state); }
                catch (Exception e) { loop.Crash(e); }
                finally { SetSynchronizationContext(previous); loop.Leave(); }
            }, null);
        }

        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override void OperationStarted() => loop.Enter();
        public override void OperationCompleted() => loop.Leave();
        public override SynchronizationContext CreateCopy() => this;
    }
}
