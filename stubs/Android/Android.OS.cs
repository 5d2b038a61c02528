// Stand-in for Mono.Android's Android.OS: Bundle, Build, and the one main thread (Looper and the
// MvvmCross main-thread dispatcher over it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using Android.Util;
using MvvmCross.Base;

namespace Android.OS;

// A key-value bag, as saved state, extras and meta-data use it.
public class Bundle : Java.Lang.Object
{
    internal readonly Dictionary<string, object> Values = new();

    public bool ContainsKey(string key) => key != null && Values.ContainsKey(key);
    public ICollection<string> KeySet() => Values.Keys.ToList();
    public Java.Lang.Object Get(string key) => ContainsKey(key) ? Java.Lang.Object.Wrap(Values[key]) : null;
    public void PutString(string key, string value) => Values[key] = value;
    public string GetString(string key) => ContainsKey(key) ? Values[key] as string : null;
    public void PutBundle(string key, Bundle value) => Values[key] = value;
    public Bundle GetBundle(string key) => ContainsKey(key) ? Values[key] as Bundle : null;
    public override string ToString() => "Bundle[" + string.Join(", ", Values.Select(kv => kv.Key + "=" + (kv.Value is string[] a ? "[" + string.Join(", ", a) + "]" : kv.Value))) + "]";
}

public enum BuildVersionCodes
{
    JellyBean = 16,
    Kitkat = 19,
    Lollipop = 21,
    R = 30,
}

public class Build
{
    public class VERSION
    {
        /// <summary>
        /// This is fixed at R (API 30) whatever the host, so version checks in app code always take
        /// their API 30 branch.
        /// </summary>
        public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
    }
}

public interface IBinder
{
}

// The one main thread: runs posted work in order; awaits started on it resume on it.
public sealed class Looper
{
    private readonly Queue<Action> _queue = new();
    private Thread _thread;
    private bool _quit;
    private bool _busy;

    public static Looper MainLooper { get; private set; }
    public bool IsCurrentThread => Thread.CurrentThread == _thread;

    internal bool IsIdle
    {
        get
        {
            lock (_queue)
                return !_busy && _queue.Count == 0;
        }
    }

    internal static void StartMain()
    {
        MainLooper = new Looper();
        MainLooper._thread = new Thread(MainLooper.Loop) { IsBackground = true, Name = "main" };
        MainLooper._thread.Start();
    }

    internal void Post(Action action)
    {
        lock (_queue)
        {
            _queue.Enqueue(action);
            Monitor.PulseAll(_queue);
        }
    }

    internal void Quit()
    {
        lock (_queue)
        {
            _quit = true;
            Monitor.PulseAll(_queue);
        }
        _thread.Join(5000);
        MainLooper = null;
    }

    private void Loop()
    {
        SynchronizationContext.SetSynchronizationContext(new MainContext(this));
        while (true)
        {
            Action action;
            lock (_queue)
            {
                while (_queue.Count == 0 && !_quit)
                    Monitor.Wait(_queue);
                if (_quit)
                    return;
                action = _queue.Dequeue();
                _busy = true;
            }
            try
            {
                action();
            }
            catch (Exception e)
            {
                // An exception is reported and the loop goes on to the next action, unlike
                // Android, where an uncaught exception on the main thread ends the process.
                AndroidDevice.ReportError(e);
            }
            lock (_queue)
                _busy = false;
        }
    }

    private sealed class MainContext(Looper looper) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => AndroidDevice.RunOnMain(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
    }
}

// The MvvmCross main-thread dispatcher: inline on the main looper, else posted to it.
public class MainThreadDispatcher : IMvxMainThreadAsyncDispatcher
{
    public Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true) => ExecuteOnMainThreadAsync(() =>
    {
        action();
        return Task.CompletedTask;
    }, maskExceptions);

    public Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true)
    {
        var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        async void Run()
        {
            try
            {
                await action();
                done.SetResult(true);
            }
            catch (Exception e) when (maskExceptions)
            {
                Log.Error("MvxDispatcher", e.ToString());
                done.SetResult(false);
            }
            catch (Exception e)
            {
                done.SetException(e);
            }
        }
        if (Looper.MainLooper?.IsCurrentThread != false)
            Run();
        else
            Looper.MainLooper.Post(Run);
        return done.Task;
    }
}
