// Stand-in for Mono.Android's Android.Content (Context, Intent), Android.Content.PM (the package
// manager, read from the app's AndroidManifest.xml) and Android.Content.Res (resources from
// res/values, the device configuration).
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        public virtual Context ApplicationContext => AndroidDevice.Application ?? this;
        public PackageManager PackageManager => AndroidDevice.PackageManager;
        public string PackageName => AndroidDevice.PackageManager.Package;
        public Resources Resources { get; } = new Resources();
        public Resources.Theme Theme { get; } = new Resources.Theme();
        public Java.IO.File FilesDir => new Java.IO.File(System.IO.Directory.CreateDirectory(System.IO.Path.Combine(AndroidDevice.DataFolder, "files")).FullName);
        public string GetString(int resId) => Resources.GetString(resId);
        public virtual void StartActivity(Intent intent) => AndroidDevice.Start(intent, null, -1);
        /// <summary>
        /// Any other name gives null here, unlike Android, which returns a system service for each
        /// name it knows.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == InputMethodService ? new Android.Views.InputMethods.InputMethodManager() : null;
    }

    public class ComponentName : Java.Lang.Object
    {
    }

    public class ActivityNotFoundException(string message) : Java.Lang.Throwable(message)
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x4000000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        internal Type ComponentType;

        public Intent(string action = null, Android.Net.Uri uri = null)
        {
            (Action, Data) = (action, uri);
        }

        public Intent(Context context, Type type)
        {
            // The context is ignored here, whereas Android takes the package name from it for the
            // component.
            ComponentType = type;
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public Intent Selector { get; set; }
        public Bundle Extras { get; } = new Bundle();

        public Intent SetAction(string action) => Set(() => Action = action);
        public Intent SetData(Android.Net.Uri data) => Set(() => Data = data);
        public Intent SetType(string type) => Set(() => Type = type);
        public Intent SetDataAndType(Android.Net.Uri data, string type) => Set(() => (Data, Type) = (data, type));
        public Intent SetFlags(ActivityFlags flags) => Set(() => Flags = flags);
        public Intent AddFlags(ActivityFlags flags) => Set(() => Flags |= flags);
        public Intent PutExtra(string name, object value) => Set(() => Extras.Values[name] = value);
        public string GetStringExtra(string name) => Extras.GetString(name);

        // Null when no app on the device takes the intent.
        public ComponentName ResolveActivity(PackageManager pm) => AndroidDevice.Resolve(this) == null ? null : new ComponentName();

        private Intent Set(Action set)
        {
            set();
            return this;
        }

        public override string ToString() => $"Intent {{ act={Action} dat={Data} typ={Type} cmp={ComponentType?.Name} extras={Extras} }}";
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        MetaData = 0x80,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public int VersionCode { get; internal set; }
        public string VersionName { get; internal set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public Bundle MetaData { get; internal set; }
    }

    // Answers for the one installed app, from its Properties/AndroidManifest.xml.
    public class PackageManager : Java.Lang.Object
    {
        private static readonly XNamespace Ns = "http://schemas.android.com/apk/res/android";
        private readonly Bundle _meta = new();
        private readonly PackageInfo _info;
        internal readonly string Package;

        internal PackageManager(string manifestPath, string fallbackPackage)
        {
            var root = manifestPath == null ? new XElement("manifest") : XDocument.Load(manifestPath).Root;
            Package = (string)root.Attribute("package") ?? fallbackPackage;
            int.TryParse((string)root.Attribute(Ns + "versionCode"), out var code);
            _info = new PackageInfo { VersionCode = code, VersionName = (string)root.Attribute(Ns + "versionName") };
            foreach (var m in root.Element("application")?.Elements("meta-data") ?? Enumerable.Empty<XElement>())
            {
                var value = (string)m.Attribute(Ns + "value");
                _meta.Values[(string)m.Attribute(Ns + "name")] = bool.TryParse(value, out var b) ? b
                    : int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : value;
            }
        }

        /// <summary>
        /// The package name is ignored, and these answers always describe the one app, unlike
        /// Android, which throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => _info;
        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags) => new ApplicationInfo { MetaData = flags.HasFlag(PackageInfoFlags.MetaData) ? _meta : null };
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Portrait = 1,
        Landscape = 2,
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; }
    }

    // The app's strings, colours and theme attributes (res/values) and the device configuration.
    public class Resources : Java.Lang.Object
    {
        public Configuration Configuration => new Configuration { Orientation = AndroidDevice.Orientation };
        public DisplayMetrics DisplayMetrics => AndroidDevice.Metrics();
        public string GetString(int id) => AppResources.Value("string", AppResources.Name("String", id)) ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        public Color GetColor(int id) => Color.ParseColor(AppResources.Value("color", AppResources.Name("Color", id)) ?? throw new NotFoundException("Color resource ID #0x" + id.ToString("x")));

        public class NotFoundException(string message) : Java.Lang.Throwable(message)
        {
        }

        public class Theme : Java.Lang.Object
        {
            // Looks the attribute up among the style items of res/values.
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
            {
                // resolveRefs is ignored here, whereas Android follows resource references through
                // to the final value when it is true.
                var value = AppResources.Value("attr", AppResources.Name("Attribute", resid));
                outValue.ResourceId = AppResources.Ref(value);
                return value != null;
            }
        }
    }
}
