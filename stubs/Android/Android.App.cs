// Stand-in for Mono.Android's Android.App: the manifest attributes, Application, Service, Activity
// (its lifecycle is driven by the device in Android's order), Dialog and PendingIntent.
using System;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App;

[AttributeUsage(AttributeTargets.Class)]
public sealed class ActivityAttribute : Attribute
{
    public string Label { get; set; }
    public string Theme { get; set; }
    public bool MainLauncher { get; set; }
    public bool NoHistory { get; set; }
    public LaunchMode LaunchMode { get; set; }
    public SoftInput WindowSoftInputMode { get; set; }
    public ConfigChanges ConfigurationChanges { get; set; }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ApplicationAttribute : Attribute
{
    public string Label { get; set; }
    public string Theme { get; set; }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ServiceAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class IntentFilterAttribute(string[] actions) : Attribute
{
}

public enum Result
{
    Canceled = 0,
    Ok = -1,
}

public class Application : Context
{
    public Application(IntPtr handle, JniHandleOwnership transfer)
    {
    }

    public virtual void OnCreate()
    {
    }
}

public class Service : Context
{
    public virtual void OnCreate()
    {
    }

    public virtual void OnDestroy()
    {
    }
}

// An activity on the device: created, started and resumed on the main looper, with a window
// whose content frame the app fills.
public class Activity : Context
{
    internal const int Destroyed = -1, Created = 1, Started = 2, Resumed = 3;
    internal int Life;
    private Window _window;
    private LayoutInflater _inflater;

    public Intent Intent { get; set; }
    public Window Window => _window ??= new Window(this);
    public IWindowManager WindowManager { get; } = new WindowManagerImpl();
    public virtual LayoutInflater LayoutInflater => _inflater ??= new LayoutInflater(this);
    public string Title { get; set; }
    public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
    public bool IsFinishing { get; private set; }
    public bool IsDestroyed => Life == Destroyed;

    public virtual void SetContentView(int layoutResID)
    {
        Window.ContentParent.RemoveAllViews();
        LayoutInflater.Inflate(layoutResID, Window.ContentParent, true);
    }

    public View FindViewById(int id) => Window.FindViewById(id);
    public T FindViewById<T>(int id) where T : View => Window.FindViewById(id) as T;

    protected virtual void OnCreate(Bundle savedInstanceState)
    {
    }

    protected virtual void OnStart()
    {
    }

    protected virtual void OnResume()
    {
    }

    protected virtual void OnPause()
    {
    }

    protected virtual void OnStop()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    protected virtual void OnSaveInstanceState(Bundle outState)
    {
    }

    protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
    }

    public virtual void OnConfigurationChanged(Configuration newConfig)
    {
    }

    public virtual void OnBackPressed() => Finish();

    public virtual void Finish()
    {
        if (!IsFinishing)
            AndroidDevice.Post(() => AndroidDevice.Remove(this));
        IsFinishing = true;
    }

    public override void StartActivity(Intent intent) => AndroidDevice.Start(intent, this, -1);
    public void StartActivityForResult(Intent intent, int requestCode) => AndroidDevice.Start(intent, this, requestCode);

    // Called by the device in Android's order; FragmentActivity takes its fragments along.
    internal virtual void PerformCreate()
    {
        // The saved state is always null here, unlike Android, which passes the Bundle saved
        // before the activity was recreated.
        OnCreate(null);
        Life = Created;
    }

    internal virtual void PerformStart()
    {
        OnStart();
        Life = Started;
    }

    internal virtual void PerformResume()
    {
        OnResume();
        Life = Resumed;
    }

    internal virtual void PerformPause()
    {
        OnPause();
        Life = Started;
    }

    internal virtual void PerformStop()
    {
        // The state is saved before OnStop here, whereas Android, for apps targeting API 28 and
        // later, calls OnSaveInstanceState after OnStop (SdkInt is fixed at R in these stubs).
        if (!IsFinishing)
            OnSaveInstanceState(new Bundle());
        OnStop();
        Life = Created;
    }

    internal virtual void PerformDestroy()
    {
        OnDestroy();
        Life = Destroyed;
    }

    internal void PerformResult(int code, Result result, Intent data) => OnActivityResult(code, result, data);
}

public class Dialog(Context context) : Java.Lang.Object
{
    private Window _window;

    public Context Context { get; } = context;
    public Window Window => _window ??= new Window(Context);
    public bool IsShowing { get; private set; }
    public bool Cancelable { get; set; } = true;
    public event EventHandler DismissEvent;

    public void SetContentView(View view) => Window.ContentParent.AddView(view);

    public void Show()
    {
        IsShowing = true;
        AndroidDevice.ShowDialog(this, true);
    }

    public void Hide() => AndroidDevice.ShowDialog(this, false);

    public void Dismiss()
    {
        if (IsShowing)
        {
            IsShowing = false;
            AndroidDevice.ShowDialog(this, false);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}

[Flags]
public enum PendingIntentFlags
{
    OneShot = 0x40000000,
    UpdateCurrent = 0x8000000,
    Immutable = 0x4000000,
}

// Android keeps one PendingIntent per request code and intent, extras aside: asking again gives the
// kept one with its first extras unless UpdateCurrent; a OneShot one is dropped once sent.
public class PendingIntent : Java.Lang.Object
{
    internal static readonly System.Collections.Generic.List<PendingIntent> Kept = new();
    private Intent _intent;
    private int _requestCode;
    private bool _oneShot;

    public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
    {
        lock (Kept)
        {
            var kept = Kept.Find(p => p._requestCode == requestCode && p._intent.ComponentType == intent.ComponentType
                && p._intent.Action == intent.Action && p._intent.Data?.ToString() == intent.Data?.ToString() && p._intent.Type == intent.Type);
            if (kept == null)
                Kept.Add(kept = new PendingIntent { _requestCode = requestCode, _intent = intent, _oneShot = flags.HasFlag(PendingIntentFlags.OneShot) });
            else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                kept._intent = intent;
            return kept;
        }
    }

    // A OneShot intent sent before sends nothing.
    public void Send()
    {
        lock (Kept)
        {
            // Sending a OneShot intent that was already sent returns silently here, unlike
            // Android, which throws PendingIntent.CanceledException.
            if (_oneShot && !Kept.Remove(this))
                return;
        }
        AndroidDevice.Start(_intent, null, -1);
    }
}
