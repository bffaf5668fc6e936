// Stand-in for the phone's UI thread: one thread runs every posted callback in order, as the
// app's dispatcher and SynchronizationContext, and tells when the app has gone quiet.
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Maui.Dispatching;

namespace Host;

sealed class UiLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<(SendOrPostCallback, object)> queue = new();
    readonly Thread thread;
    int pending;
    long last = Environment.TickCount64;
    public Action<Exception> Error;
    /// <summary>Runs after each callback, as a renderer reacting to what changed.</summary>
    public Action After;

    public UiLoop()
    {
        thread = new Thread(Run) { IsBackground = true, Name = "ui" };
        thread.Start();
        Http.Watch();
    }

    void Run()
    {
        SetSynchronizationContext(this);
        foreach (var (d, s) in queue.GetConsumingEnumerable())
        {
            try { d(s); After?.Invoke(); }
            catch (Exception e) { Error?.Invoke(e); }
            last = Environment.TickCount64;
            Interlocked.Decrement(ref pending);
        }
    }

    public override void Post(SendOrPostCallback d, object state)
    {
        Interlocked.Increment(ref pending);
        last = Environment.TickCount64;
        try { queue.Add((d, state)); }
        catch (InvalidOperationException) { Interlocked.Decrement(ref pending); } // the phone was switched off
    }

    /// <summary>
    /// Unlike the base SynchronizationContext, which runs the callback at once on the calling
    /// thread, Send here runs it on the ui thread and blocks until it returns, rethrowing its
    /// exception; on the ui thread itself it runs inline.
    /// </summary>
    public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

    public override SynchronizationContext CreateCopy() => this;

    public T Invoke<T>(Func<T> f)
    {
        if (!IsDispatchRequired) return f();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(_ => { try { done.SetResult(f()); } catch (Exception e) { done.SetException(e); } }, null);
        return done.Task.GetAwaiter().GetResult();
    }

    /// <summary>Waits until nothing has run, been queued or been in flight on HTTP for quietMs.</summary>
    public bool WaitIdle(int quietMs = 250, int timeoutMs = 30000)
    {
        var sw = Stopwatch.StartNew();
        while (sw.ElapsedMilliseconds < timeoutMs)
        {
            if (pending == 0 && Http.InFlight == 0 && Environment.TickCount64 - Math.Max(last, Http.Last) >= quietMs) return true;
            Thread.Sleep(10);
        }
        return false;
    }

    public void Stop() => queue.CompleteAdding();

    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    public bool Dispatch(Action action)
    {
        Post(_ => action(), null);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Interlocked.Increment(ref pending);
        Task.Delay(delay).ContinueWith(_ => { Dispatch(action); Interlocked.Decrement(ref pending); });
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Timer(this);

    /// <summary>
    /// Every thread gets this one loop here, whereas MAUI's dispatcher provider gives null on a
    /// thread that has no dispatcher of its own.
    /// </summary>
    public IDispatcher GetForCurrentThread() => this;

    sealed class Timer(UiLoop loop) : IDispatcherTimer
    {
        System.Threading.Timer timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            timer = new System.Threading.Timer(_ => loop.Dispatch(() =>
            {
                if (!IsRunning) return;
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}

/// <summary>Counts the HTTP requests in flight, so the host waits for the server's answers.</summary>
static class Http
{
    static int inFlight, watching;
    public static int InFlight => inFlight;
    public static long Last;

    public static void Watch()
    {
        if (Interlocked.Exchange(ref watching, 1) == 0)
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(l =>
            {
                if (l.Name == "HttpHandlerDiagnosticListener")
                    l.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key.EndsWith("HttpRequestOut.Start")) Interlocked.Increment(ref inFlight);
                        else if (e.Key.EndsWith("HttpRequestOut.Stop")) Interlocked.Decrement(ref inFlight);
                        Last = Environment.TickCount64;
                    }));
            }));
    }

    sealed class Observer<T>(Action<T> next) : IObserver<T>
    {
        public void OnNext(T value) => next(value);
        public void OnError(Exception error) { }
        public void OnCompleted() { }
    }
}
