// Stand-in for the Android device itself (and Android.Runtime's attributes): the activity manager,
// the app's resources read from its output folder, and AndroidDevice, the host API through which
// stubs/Device and the tests boot the app and act as the person holding the phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using AndroidX.DrawerLayout.Widget;
using Firebase.Messaging;
using Orientation = Android.Content.Res.Orientation;

namespace Android.Runtime;

public enum JniHandleOwnership
{
    DoNotTransfer = 0,
    TransferLocalRef = 1,
}

[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
public sealed class RegisterAttribute(string name, string signature = null, string connector = null) : Attribute
{
    public string Name { get; } = name;
    public int ApiSince { get; set; }
}

[AttributeUsage(AttributeTargets.All)]
public sealed class PreserveAttribute : Attribute
{
    public bool AllMembers { get; set; }
}

// Host API of the stand-in device. Boot starts the app as Android does; the other members act
// on the screen from outside (taps, typing, back, rotation, keyboard, pushes) and read what the
// app did (screen, intents sent to other apps, notifications, web page, log).
public static class AndroidDevice
{
    public const int StatusBarHeight = 66;
    private static readonly List<Activity> _stack = new();
    private static readonly List<Dialog> _dialogs = new();
    private static readonly List<Intent> _sent = new();
    private static readonly List<(Activity caller, int code)> _results = new List<(Activity, int)>();
    private static readonly List<(int id, Notification n)> _notifications = new List<(int, Notification)>();
    private static readonly List<Exception> _errors = new();
    private static readonly List<string> _log = new();
    private static FirebaseMessagingService _messaging;
    private static int _work;
    private static bool _layoutPosted;
    internal static PackageManager PackageManager;

    public static Assembly AppAssembly { get; private set; }
    public static string DataFolder { get; private set; }
    public static Application Application { get; private set; }
    public static Orientation Orientation { get; private set; } = Orientation.Portrait;
    // Height of the soft keyboard in pixels, 0 when hidden.
    public static int KeyboardHeight { get; private set; }
    // The other app's intent now covering ours (browser, dialer, picker...), or null.
    public static Intent ForegroundIntent { get; private set; }
    public static IReadOnlyList<Activity> Activities => Copy(_stack);
    public static Activity TopActivity => Activities.LastOrDefault();
    public static IReadOnlyList<Dialog> Dialogs => Copy(_dialogs);
    public static IReadOnlyList<Intent> SentIntents => Copy(_sent);
    public static IReadOnlyList<Exception> Errors => Copy(_errors);
    public static IReadOnlyList<string> Logcat => Copy(_log);
    // Posted notifications by id, in posting order.
    public static IReadOnlyList<(int id, Notification notification)> Notifications => Copy(_notifications);

    private static List<T> Copy<T>(List<T> list)
    {
        lock (list)
            return list.ToList();
    }

    // Starts the main looper, creates the app's Application subclass and starts the activity
    // marked MainLauncher = true. The app's files are read beside appAssembly.
    public static void Boot(Assembly appAssembly, string dataFolder)
    {
        Stop();
        AppAssembly = appAssembly;
        DataFolder = dataFolder;
        Directory.CreateDirectory(dataFolder);
        AppResources.Load(appAssembly);
        PackageManager = new PackageManager(AppResources.FilePath("Properties/AndroidManifest.xml"), appAssembly.GetName().Name.ToLowerInvariant());
        HttpWatch.Ensure();
        Looper.StartMain();
        RunOnMain(() =>
        {
            var types = appAssembly.GetTypes();
            Application = (Application)New(types.FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract) ?? typeof(Application));
            Application.OnCreate();
            var main = types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("No activity with MainLauncher = true");
            Start(new Intent(Application, main), null, -1);
        });
    }

    // Destroys every activity and the service, stops the looper and forgets all state.
    public static void Stop()
    {
        if (Looper.MainLooper != null)
        {
            Guard(() => RunOnMain(() =>
            {
                foreach (var a in Activities.Reverse())
                    Guard(() => Teardown(a));
                Guard(() => _messaging?.OnDestroy());
            }));
            Looper.MainLooper.Quit();
        }
        foreach (var list in new System.Collections.IList[] { _stack, _dialogs, _sent, _results, _notifications, _errors, _log, PendingIntent.Kept })
        {
            lock (list)
                list.Clear();
        }
        CookieManager.Reset();
        MvvmCross.Platforms.Android.Core.MvxAndroidSetupSingleton.Reset();
        Application = null;
        _messaging = null;
        ForegroundIntent = null;
        KeyboardHeight = 0;
        Orientation = Orientation.Portrait;
        _layoutPosted = false;
    }

    // Waits until the main looper has nothing to do, no HTTP request is in flight, no queued or
    // device work is pending and the process hardly uses the CPU, for a short quiet spell. False on timeout.
    public static bool WaitIdle(int timeoutMs = 15000)
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        var process = System.Diagnostics.Process.GetCurrentProcess();
        var cpu = TimeSpan.Zero;
        for (var quiet = 0; watch.ElapsedMilliseconds < timeoutMs; Thread.Sleep(10))
        {
            var idle = (Looper.MainLooper?.IsIdle ?? true) && HttpWatch.InFlight == 0 && _work == 0 && ThreadPool.PendingWorkItemCount == 0;
            quiet = idle ? quiet + 1 : 0;
            process.Refresh();
            if (quiet == 1)
                cpu = process.TotalProcessorTime;
            else if (quiet >= 20 && (process.TotalProcessorTime - cpu).TotalMilliseconds < 30)
                return true;
            else if (quiet >= 20)
                quiet = 0;
        }
        return false;
    }

    // Runs on the main looper and waits; exceptions reach the caller.
    public static void RunOnMain(Action action) => RunOnMain<object>(() =>
    {
        action();
        return null;
    });

    public static T RunOnMain<T>(Func<T> func)
    {
        var looper = Looper.MainLooper;
        if (looper == null || looper.IsCurrentThread)
            return func();
        T result = default;
        ExceptionDispatchInfo error = null;
        using var done = new ManualResetEventSlim();
        looper.Post(() =>
        {
            try
            {
                result = func();
            }
            catch (Exception e)
            {
                error = ExceptionDispatchInfo.Capture(e);
            }
            done.Set();
        });
        if (!done.Wait(60000))
            throw new TimeoutException("The main looper did not run the call");
        error?.Throw();
        return result;
    }

    // A view by its android:id name, in the showing dialogs, then the top activity.
    public static View FindView(string idName) => RunOnMain(() =>
    {
        var id = AppResources.Id("Id", idName);
        return id == 0 ? null : Roots().Select(r => r.FindViewById(id)).FirstOrDefault(v => v != null);
    });

    public static T FindView<T>(string idName) where T : View => FindView(idName) as T;

    public static List<T> FindViews<T>() where T : View => RunOnMain(() => Roots().SelectMany(r => r.Descendants()).OfType<T>().ToList());

    public static string IdName(int id) => AppResources.Name("Id", id);

    // Taps the view with that id name, or else the navigation-view menu item with that id.
    public static void Tap(string idName)
    {
        // A view built in code has no id: its visible text names it instead.
        var view = FindView(idName) ?? FindViews<Android.Widget.TextView>().FirstOrDefault(t => t.Visibility == ViewStates.Visible && t.Text == idName);
        if (view != null)
        {
            Tap(view);
            return;
        }
        var id = AppResources.Id("Id", idName);
        var nav = FindViews<Google.Android.Material.Navigation.NavigationView>().FirstOrDefault(n => n.Menu.FindItem(id) != null)
            ?? throw new InvalidOperationException("Nothing to tap with id " + idName);
        RunOnMain(() => nav.PerformItemSelected(nav.Menu.FindItem(id)));
    }

    // A tap goes to the nearest view that handles clicks, or to the list row holding it.
    public static void Tap(View view) => RunOnMain(() =>
    {
        for (var v = view; v != null; v = v.Parent as View)
        {
            if (v.HasClickHandler || v.RowOf != null)
            {
                if (!v.Enabled)
                    return;
                if (v.HasClickHandler)
                    v.PerformClick();
                else
                    v.RowOf.PerformRowClick(v);
                return;
            }
        }
    });

    // Taps a list row: item 'group' of a list, or a group (child null) or child of an expandable list.
    public static void ClickListItem(string listIdName, int group, int? child = null) => RunOnMain(() =>
    {
        var list = FindView<Android.Widget.AdapterView>(listIdName) ?? throw new InvalidOperationException("No list " + listIdName);
        var key = child == null ? (object)group : (group, child.Value);
        list.PerformRowClick(list.Children.FirstOrDefault(r => Equals(r.RowPosition, key))
            ?? throw new InvalidOperationException("No row " + key + " shown in " + listIdName));
    });

    public static void TypeText(string idName, string text)
    {
        var view = FindView<Android.Widget.TextView>(idName) ?? throw new InvalidOperationException("No text view " + idName);
        RunOnMain(() => view.Text = text);
    }

    // Opens or closes the drawer on the "start"/"left" or "end"/"right" side of the first drawer layout.
    public static void SetDrawer(string side, bool open) => RunOnMain(() =>
    {
        var drawer = FindViews<DrawerLayout>().FirstOrDefault() ?? throw new InvalidOperationException("No drawer layout");
        var gravity = side == "end" || side == "right" ? AndroidX.Core.View.GravityCompat.End : AndroidX.Core.View.GravityCompat.Start;
        if (open)
            drawer.OpenDrawer(gravity);
        else
            drawer.CloseDrawer(gravity);
    });

    // Back key: leaves another app in front, cancels a dialog, closes an open drawer, or goes to the top activity.
    public static void Back() => RunOnMain(() =>
    {
        if (ForegroundIntent != null)
            ReturnFromOtherApp(Result.Canceled, null);
        else if (Dialogs.LastOrDefault() is Dialog dialog)
            dialog.Dismiss();
        else if (FindViews<DrawerLayout>().FirstOrDefault(d => d.AnyOpen) is DrawerLayout drawer)
            drawer.CloseDrawers();
        else
            TopActivity?.OnBackPressed();
    });

    // The other app in front (file picker...) answers; a waiting StartActivityForResult gets it.
    public static void AnswerActivityResult(Result result, Intent data) => RunOnMain(() => ReturnFromOtherApp(result, data));

    // Picks a file in the file picker in front, which lists only files of the type it was asked for.
    public static void PickFile(string path)
    {
        var want = (ForegroundIntent?.Type ?? "*/*").Split('/');
        var type = (MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(path).TrimStart('.')) ?? "application/octet-stream").Split('/');
        var listed = want.Length == 2 && (want[0] == "*" || want[0] == type[0]) && (want[1] == "*" || want[1] == type[1]);
        AnswerActivityResult(listed ? Result.Ok : Result.Canceled, listed ? new Intent().SetData(Android.Net.Uri.Parse("file://" + Path.GetFullPath(path))) : null);
    }

    private static void ReturnFromOtherApp(Result result, Intent data)
    {
        ForegroundIntent = null;
        List<(Activity caller, int code)> pending;
        lock (_results)
        {
            pending = _results.ToList();
            _results.Clear();
        }
        foreach (var (caller, code) in pending.Where(p => !p.caller.IsDestroyed))
            caller.PerformResult(code, result, data);
        Foreground();
    }

    // Turns the device: every activity gets OnConfigurationChanged (none is recreated), then a new layout.
    public static void Rotate() => RunOnMain(() =>
    {
        Orientation = Orientation == Orientation.Portrait ? Orientation.Landscape : Orientation.Portrait;
        foreach (var a in Activities)
            a.OnConfigurationChanged(CurrentConfiguration());
        ScheduleLayout();
    });

    // Shows or hides the soft keyboard; a window with AdjustResize gets a smaller content frame.
    public static void SetKeyboard(bool visible, int height = 800)
    {
        KeyboardHeight = visible ? height : 0;
        ScheduleLayout();
    }

    // The first web view on the screen.
    public static WebView WebView => FindViews<WebView>().FirstOrDefault();

    // The page calls window.name.method(args) on the top web view.
    public static string CallJavascriptInterface(string name, string method, params string[] args)
        => (WebView ?? throw new InvalidOperationException("No web view")).CallJavascriptInterface(name, method, args);

    // A push message for the app's FirebaseMessagingService, received on a worker as Firebase does.
    public static void DeliverPush(IDictionary<string, string> data, string title = null, string body = null)
    {
        var message = new RemoteMessage(data ?? new Dictionary<string, string>(), title == null && body == null ? null : new RemoteMessage.Notification(title, body));
        RunWork(() => Messaging().OnMessageReceived(message));
    }

    public static void DeliverNewToken(string token) => RunWork(() => Messaging().OnNewToken(token));

    // Opens a posted notification: its content intent is sent; AutoCancel removes it.
    public static void OpenNotification(int id) => RunOnMain(() =>
    {
        var n = Notifications.First(x => x.id == id).notification;
        if (n.AutoCancel)
            CancelNotification(id);
        n.ContentIntent?.Send();
    });

    private static FirebaseMessagingService Messaging() => RunOnMain(() =>
    {
        if (_messaging == null)
        {
            _messaging = (FirebaseMessagingService)New(AppAssembly.GetTypes().First(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract));
            _messaging.OnCreate();
        }
        return _messaging;
    });

    // A short text picture of the screen and of what the app did outside it.
    public static string DumpScreen() => RunOnMain(() =>
    {
        var sb = new StringBuilder();
        if (TopActivity != null)
        {
            sb.AppendLine("== " + TopActivity.GetType().Name + (ForegroundIntent != null ? " (covered by " + ForegroundIntent + ")" : ""));
            Dump(TopActivity.Window.DecorView, 0, sb);
        }
        foreach (var d in Dialogs)
        {
            sb.AppendLine("== dialog");
            Dump(d.Window.DecorView, 0, sb);
        }
        foreach (var w in FindViews<WebView>().Where(w => w.SentJavaScript.Count > 0))
            sb.AppendLine("js sent: " + w.SentJavaScript.Last());
        foreach (var (id, n) in Notifications)
            sb.AppendLine("notification " + id + ": " + n);
        foreach (var i in SentIntents)
            sb.AppendLine("sent to another app: " + i);
        return sb.ToString();
    });

    private static void Dump(View v, int depth, StringBuilder sb)
    {
        if (v.Visibility != ViewStates.Visible)
            return;
        var line = v.Describe();
        if (v.RowOf != null)
            line = "row " + v.RowPosition + (line == null ? "" : ": " + line);
        if (line != null)
            sb.Append(' ', depth * 2).AppendLine(line);
        foreach (var c in (v as ViewGroup)?.Children.Where(c => (v as DrawerLayout)?.IsShown(c) != false) ?? Enumerable.Empty<View>())
            Dump(c, line == null ? depth : depth + 1, sb);
    }

    private static IEnumerable<View> Roots() => Dialogs.Reverse().Select(d => d.Window.DecorView).Concat(Activities.Reverse().Take(1).Select(a => a.Window.DecorView));

    // ---- Internals for the other stand-in files ----

    internal static void Post(Action action)
    {
        if (Looper.MainLooper == null)
            action();
        else
            Looper.MainLooper.Post(action);
    }

    // Runs on a worker and waits for it.
    internal static void RunWork(Action action) => Task.Run(action).GetAwaiter().GetResult();

    internal static void StartWork(Action action)
    {
        Interlocked.Increment(ref _work);
        Task.Run(() =>
        {
            Guard(action);
            Interlocked.Decrement(ref _work);
        });
    }

    internal static void ReportError(Exception e)
    {
        lock (_errors)
            _errors.Add(e);
        Log.Error("AndroidRuntime", e.ToString());
    }

    private static void Guard(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            ReportError(e);
        }
    }

    internal static int AddLog(string line)
    {
        lock (_log)
            _log.Add(line);
        return 0;
    }

    internal static void Notify(int id, Notification n)
    {
        CancelNotification(id);
        lock (_notifications)
            _notifications.Add((id, n));
    }

    internal static void CancelNotification(int id)
    {
        lock (_notifications)
            _notifications.RemoveAll(x => x.id == id);
    }

    // Android creates app classes through their (IntPtr, JniHandleOwnership) constructor when they have no default one.
    internal static object New(Type type)
    {
        var handle = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null);
        return handle != null && type.GetConstructor(Type.EmptyTypes) == null
            ? handle.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer })
            : Activator.CreateInstance(type, true);
    }

    internal static Configuration CurrentConfiguration() => new Configuration { Orientation = Orientation };

    internal static DisplayMetrics Metrics() => new DisplayMetrics
    {
        Density = 2.75f,
        WidthPixels = Orientation == Orientation.Portrait ? 1080 : 2220,
        HeightPixels = Orientation == Orientation.Portrait ? 2220 : 1080,
    };

    // The other app that takes an intent (browser, dialer, email, files, installer), or null.
    internal static string Resolve(Intent intent)
    {
        var i = intent.Selector ?? intent;
        var scheme = i.Data?.Scheme?.ToLowerInvariant();
        return i.Action switch
        {
            Intent.ActionView => i.Type == "application/vnd.android.package-archive" ? "installer"
                : scheme == "http" || scheme == "https" ? "browser" : scheme == "tel" ? "dialer" : scheme == "mailto" ? "email" : i.Data != null ? "files" : null,
            Intent.ActionDial => "dialer",
            Intent.ActionSend => "email",
            Intent.ActionSendto => scheme == "mailto" ? "email" : null,
            Intent.ActionGetContent => "files",
            _ => null,
        };
    }

    internal static void Start(Intent intent, Activity caller, int requestCode)
    {
        if (intent.ComponentType != null)
        {
            Post(() => Launch(intent));
            return;
        }
        if (Resolve(intent) == null)
            throw new ActivityNotFoundException("No Activity found to handle " + intent);
        lock (_sent)
            _sent.Add(intent);
        if (requestCode >= 0)
        {
            lock (_results)
                _results.Add((caller, requestCode));
        }
        Log.Info("ActivityManager", "START " + intent);
        Post(() =>
        {
            ForegroundIntent = intent;
            var top = TopActivity;
            if (top?.Life == Activity.Resumed)
            {
                top.PerformPause();
                top.PerformStop();
            }
        });
    }

    private static void Launch(Intent intent)
    {
        var type = intent.ComponentType;
        var attr = type.GetCustomAttribute<ActivityAttribute>();
        var prev = TopActivity;
        if (prev?.GetType() == type && (intent.Flags.HasFlag(ActivityFlags.SingleTop) || attr?.LaunchMode == LaunchMode.SingleTop))
        {
            prev.Intent = intent;
            return;
        }
        var activity = (Activity)New(type);
        activity.Intent = intent;
        activity.Window.SoftInputMode = attr?.WindowSoftInputMode ?? 0;
        if (prev?.Life == Activity.Resumed)
            prev.PerformPause();
        lock (_stack)
            _stack.Add(activity);
        activity.PerformCreate();
        activity.PerformStart();
        activity.PerformResume();
        if (prev?.Life >= Activity.Started)
            prev.PerformStop();
        if (prev != null && prev.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
            Remove(prev);
        ScheduleLayout();
    }

    // Finishes an activity: the one below comes back, then it is destroyed.
    internal static void Remove(Activity a)
    {
        if (!Activities.Contains(a))
            return;
        var wasTop = a == TopActivity;
        if (a.Life == Activity.Resumed)
            a.PerformPause();
        lock (_stack)
            _stack.Remove(a);
        if (wasTop && ForegroundIntent == null)
            Foreground();
        Teardown(a);
    }

    private static void Teardown(Activity a)
    {
        if (a.Life == Activity.Resumed)
            a.PerformPause();
        if (a.Life >= Activity.Started)
            a.PerformStop();
        if (a.Life != Activity.Destroyed)
            a.PerformDestroy();
        lock (_stack)
            _stack.Remove(a);
        lock (_dialogs)
            _dialogs.RemoveAll(d => d.Context == a);
        ScheduleLayout();
    }

    // Brings the top activity back to resumed.
    internal static void Foreground()
    {
        var top = TopActivity;
        if (top?.Life < Activity.Started)
            top.PerformStart();
        if (top?.Life < Activity.Resumed)
            top.PerformResume();
        ScheduleLayout();
    }

    internal static void ShowDialog(Dialog d, bool show)
    {
        lock (_dialogs)
        {
            _dialogs.Remove(d);
            if (show)
                _dialogs.Add(d);
        }
        ScheduleLayout();
    }

    // Lays the windows out once the looper gets to it (requests in between coalesce).
    internal static void ScheduleLayout()
    {
        if (_layoutPosted || Looper.MainLooper == null)
            return;
        _layoutPosted = true;
        Post(() =>
        {
            _layoutPosted = false;
            var m = Metrics();
            var top = TopActivity;
            var resize = (top?.Window.SoftInputMode & SoftInput.MaskAdjust) == SoftInput.AdjustResize;
            top?.Window.Layout(m.WidthPixels, m.HeightPixels, resize ? KeyboardHeight : 0);
        });
    }
}

// The app's Resource constants (by reflection) and its files in the output folder.
internal static class AppResources
{
    private static readonly Dictionary<string, Dictionary<string, int>> _ids = new();
    private static readonly Dictionary<string, Dictionary<int, string>> _names = new();
    private static Dictionary<string, string> _values;
    private static Type _resource;
    private static string[] _roots = new string[0];
    private static int _next;

    internal static void Load(Assembly app)
    {
        lock (_ids)
        {
            _resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
            _ids.Clear();
            _names.Clear();
            _values = null;
            _next = 0x7f7f0000;
            var dir = Path.GetDirectoryName(app.Location);
            _roots = new[] { Path.Combine(dir, "src"), dir, Path.Combine(AppContext.BaseDirectory, "src"), AppContext.BaseDirectory };
        }
    }

    // The Resource class name of an XML resource type: id -> Id, attr -> Attribute...
    internal static string Kind(string xmlKind) => xmlKind == "attr" ? "Attribute" : char.ToUpperInvariant(xmlKind[0]) + xmlKind.Substring(1);

    private static Dictionary<string, int> Table(string kind)
    {
        if (!_ids.TryGetValue(kind, out var table))
        {
            table = _ids[kind] = new Dictionary<string, int>();
            var names = _names[kind] = new Dictionary<int, string>();
            foreach (var f in _resource?.GetNestedType(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)) ?? new FieldInfo[0])
            {
                table[f.Name] = (int)f.GetValue(null);
                names[table[f.Name]] = f.Name;
            }
        }
        return table;
    }

    // The id of a named resource; with create, a new id for a name the Resource class lacks.
    internal static int Id(string kind, string name, bool create = false)
    {
        lock (_ids)
        {
            var table = Table(kind);
            var id = 0;
            if (name == null || table.TryGetValue(name, out id) || !create)
                return id;
            table[name] = ++_next;
            _names[kind][_next] = name;
            return _next;
        }
    }

    internal static string Name(string kind, int id)
    {
        lock (_ids)
        {
            Table(kind);
            return _names[kind].TryGetValue(id, out var name) ? name : null;
        }
    }

    // "@kind/name" or "@+id/name" to an id.
    internal static int Ref(string value)
    {
        var parts = value?.TrimStart('@', '+').Split('/');
        return value?.StartsWith("@") != true || parts.Length != 2 ? 0 : Id(Kind(parts[0]), parts[1], parts[0] == "id");
    }

    internal static string FilePath(string relative) => _roots.Select(r => Path.Combine(r, relative)).FirstOrDefault(File.Exists);

    internal static string AssetPath(string relative) => FilePath(Path.Combine("Assets", relative));

    internal static XElement Xml(string folder, string name)
    {
        var path = name == null ? null : FilePath(Path.Combine("Resources", folder, name + ".xml"));
        return path == null ? null : XDocument.Load(path).Root;
    }

    // A value from res/values/*.xml: string/color/dimen by name, attr from the style items.
    internal static string Value(string xmlKind, string name)
    {
        lock (_ids)
        {
            if (_values == null)
            {
                _values = new Dictionary<string, string>();
                var dir = _roots.Select(r => Path.Combine(r, "Resources", "values")).FirstOrDefault(Directory.Exists);
                foreach (var e in (dir == null ? new string[0] : Directory.GetFiles(dir, "*.xml")).SelectMany(f => XDocument.Load(f).Root.Elements()))
                {
                    if (e.Name.LocalName != "style")
                        _values[e.Name.LocalName + "/" + (string)e.Attribute("name")] = e.Value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
                    foreach (var item in e.Elements("item"))
                        _values.TryAdd("attr/" + ((string)item.Attribute("name")).Replace("android:", ""), item.Value.Trim());
                }
            }
            if (name == null || !_values.TryGetValue(xmlKind + "/" + name, out var value))
                return null;
            var parts = value.TrimStart('@').Split('/');
            return xmlKind != "attr" && value.StartsWith("@") && parts.Length == 2 ? Value(parts[0], parts[1]) : value;
        }
    }

    // A text attribute: "@string/name" is looked up, anything else is literal.
    internal static string Text(string value) => value != null && value.StartsWith("@string/") ? Value("string", value.Substring(8)) : value;
}

// Counts the HTTP requests in flight anywhere in the process (HttpClient diagnostics).
internal sealed class HttpWatch : IObserver<System.Diagnostics.DiagnosticListener>, IObserver<KeyValuePair<string, object>>
{
    private static int _inFlight;
    private static IDisposable _subscription;

    internal static int InFlight => Volatile.Read(ref _inFlight);

    internal static void Ensure() => _subscription ??= System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

    public void OnNext(System.Diagnostics.DiagnosticListener listener)
    {
        if (listener.Name == "HttpHandlerDiagnosticListener")
            listener.Subscribe(this, (name, a, b) => true);
    }

    public void OnNext(KeyValuePair<string, object> e)
    {
        if (e.Key == "System.Net.Http.HttpRequestOut.Start")
            Interlocked.Increment(ref _inFlight);
        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
            Interlocked.Decrement(ref _inFlight);
    }

    public void OnCompleted()
    {
    }

    public void OnError(Exception error)
    {
    }
}
