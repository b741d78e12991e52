// Stand-in for the phone's main (UI) thread and MAUI's Android dispatcher on it: one thread with a
// SynchronizationContext that runs posted work in order, an IDispatcher/IDispatcherProvider for
// MAUI (DispatcherProvider.SetCurrent) and a working IDispatcherTimer. The thread lives as long as
// the process, across launches of the app.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace StandIn
{
    /// <summary>The phone's UI thread. Tests use Run/InvokeAsync to act on the app as the UI would.</summary>
    public static class UiThread
    {
        static readonly BlockingCollection<Action> s_queue = new();
        static readonly Thread s_thread;

        static UiThread()
        {
            s_thread = new Thread(Loop) { IsBackground = true, Name = "phone UI thread" };
            s_thread.Start();
        }

        public static Thread Thread => s_thread;
        public static bool IsCurrent => Thread.CurrentThread == s_thread;

        /// <summary>Queues work to run on the UI thread, after what is already queued.</summary>
        public static void Post(Action action) => s_queue.Add(action);

        /// <summary>Runs the action on the UI thread and waits for it (inline when already there).</summary>
        public static void Run(Action action) => Run<object?>(() => { action(); return null; });

        public static T Run<T>(Func<T> func)
        {
            if (IsCurrent) return func();
            return InvokeAsync(() => Task.FromResult(func())).GetAwaiter().GetResult();
        }

        /// <summary>Starts async work on the UI thread; the task ends when it does.</summary>
        public static Task InvokeAsync(Func<Task> func) => InvokeAsync(async () => { await func(); return true; });

        public static Task<T> InvokeAsync<T>(Func<Task<T>> func)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async () =>
            {
                try { tcs.SetResult(await func()); }
                catch (Exception ex) { tcs.SetException(ex); }
            });
            return tcs.Task;
        }

        /// <summary>Waits until everything queued so far on the UI thread has run.</summary>
        public static void WaitIdle() => Run(() => { });

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext());
            foreach (var action in s_queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception ex) { PhoneLog.Add("crash", "unhandled exception on the UI thread: " + ex); }
            }
        }

        sealed class UiSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object? state) => UiThread.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object? state) => Run(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>MAUI's dispatcher for the UI thread.</summary>
    internal sealed class UiDispatcher : IDispatcher
    {
        public static readonly UiDispatcher Instance = new();

        public bool IsDispatchRequired => !UiThread.IsCurrent;

        public bool Dispatch(Action action) { UiThread.Post(action); return true; }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            _ = Task.Delay(delay).ContinueWith(_ => UiThread.Post(action), TaskScheduler.Default);
            return true;
        }

        public IDispatcherTimer CreateTimer() => new UiTimer();

        sealed class UiTimer : IDispatcherTimer
        {
            int _generation;

            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning { get; private set; }
            public event EventHandler? Tick;

            public void Start()
            {
                if (IsRunning) return;
                IsRunning = true;
                int generation = ++_generation;
                _ = Task.Run(async () =>
                {
                    while (true)
                    {
                        await Task.Delay(Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1));
                        var fired = new TaskCompletionSource();
                        UiThread.Post(() =>
                        {
                            try
                            {
                                if (generation == _generation && IsRunning)
                                {
                                    if (!IsRepeating) IsRunning = false;
                                    Tick?.Invoke(this, EventArgs.Empty);
                                }
                            }
                            finally { fired.SetResult(); }
                        });
                        await fired.Task;
                        if (generation != _generation || !IsRunning) return;
                    }
                });
            }

            public void Stop()
            {
                IsRunning = false;
                _generation++;
            }
        }
    }

    internal sealed class UiDispatcherProvider : IDispatcherProvider
    {
        public IDispatcher? GetForCurrentThread() => UiThread.IsCurrent ? UiDispatcher.Instance : null;
    }
}
