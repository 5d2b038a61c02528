// Stand-in for Mono.Android's Android.Views: views as plain objects in a tree (id, tag,
// visibility, click/touch/layout-change events, layout params), windows with their decor view,
// menus, and the LayoutInflater that builds views from the app's layout XML. Nothing is drawn; a
// layout pass only hands out bounds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views;

public enum ViewStates
{
    Visible = 0,
    Invisible = 4,
    Gone = 8,
}

[Flags]
public enum SoftInput
{
    StateHidden = 2,
    AdjustResize = 0x10,
    AdjustPan = 0x20,
    MaskAdjust = 0xf0,
}

[Flags]
public enum SystemUiFlags
{
    HideNavigation = 2,
    Fullscreen = 4,
    LayoutStable = 0x100,
    LayoutHideNavigation = 0x200,
    LayoutFullscreen = 0x400,
    Immersive = 0x800,
}

public enum StatusBarVisibility
{
    Visible = 0,
}

public enum WindowFeatures
{
    NoTitle = 1,
}

public enum MotionEventActions
{
    Down = 0,
    Up = 1,
    Move = 2,
    PointerUp = 6,
    Mask = 255,
}

public class InflateException(string message, Exception inner = null) : Exception(message, inner)
{
}

public class MotionEvent : Java.Lang.Object
{
    private float _x, _y;
    public MotionEventActions ActionMasked { get; private set; }
    public float GetX() => _x;
    public float GetY() => _y;
    /// <summary>
    /// The downTime, eventTime and metaState arguments are ignored in this stub; Android keeps them
    /// in the event.
    /// </summary>
    public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new() { ActionMasked = action, _x = x, _y = y };
}

public interface IViewParent
{
    IViewParent Parent { get; }
    void RequestLayout();
}

public interface IMenuItem
{
    int ItemId { get; }
    string Title { get; }
}

public interface IMenu
{
    int Size();
    IMenuItem GetItem(int index);
    IMenuItem FindItem(int id);
}

// A menu as inflated from res/menu XML (groups flattened).
internal class Menu : Java.Lang.Object, IMenu
{
    private readonly List<IMenuItem> _items = new();

    public int Size() => _items.Count;
    public IMenuItem GetItem(int index) => _items[index];
    public IMenuItem FindItem(int id) => _items.FirstOrDefault(i => i.ItemId == id);

    internal static Menu Inflate(string reference)
    {
        var menu = new Menu();
        var xml = AppResources.Xml("menu", reference?.Split('/').Last()) ?? throw new InflateException("No menu " + reference);
        foreach (var a in xml.Descendants().Where(e => e.Name.LocalName == "item").Select(e => new XmlAttributeSet(e)))
            menu._items.Add(new MenuItem { ItemId = AppResources.Ref(a.Android("id")), Title = AppResources.Text(a.Android("title")) });
        return menu;
    }
}

internal class MenuItem : Java.Lang.Object, IMenuItem
{
    public int ItemId { get; set; }
    public string Title { get; set; }
}

public class WindowInsets(int left, int top, int right, int bottom) : Java.Lang.Object
{
    public int StableInsetLeft { get; } = left;
    public int StableInsetTop { get; } = top;
    public int StableInsetRight { get; } = right;
    public int StableInsetBottom { get; } = bottom;
}

// A view: a node of the tree with the state the app sets and reads; nothing is drawn.
public class View(Context context) : Java.Lang.Object
{
    private ViewStates _visibility;
    private ViewGroup.LayoutParams _params;
    internal Android.Widget.AdapterView RowOf;
    internal object RowPosition;

    public Context Context { get; } = context;
    public virtual int Id { get; set; }
    public Java.Lang.Object Tag { get; set; }
    public bool Enabled { get; set; } = true;
    public bool Selected { get; set; }
    public string ContentDescription { get; set; }
    public IViewParent Parent { get; internal set; }
    public int PaddingLeft { get; private set; }
    public int PaddingTop { get; private set; }
    public int PaddingRight { get; private set; }
    public int PaddingBottom { get; private set; }
    public int Left { get; private set; }
    public int Top { get; private set; }
    public int Right { get; private set; }
    public int Bottom { get; private set; }
    public int Width => Right - Left;
    public int Height => Bottom - Top;
    public StatusBarVisibility SystemUiVisibility { get; set; }
    public int BackgroundResource { get; private set; }
    public event EventHandler Click;
    public event EventHandler<LayoutChangeEventArgs> LayoutChange;

    public virtual ViewStates Visibility
    {
        get => _visibility;
        set
        {
            _visibility = value;
            RequestLayout();
        }
    }

    public ViewGroup.LayoutParams LayoutParameters
    {
        get => _params;
        set
        {
            _params = value;
            RequestLayout();
        }
    }

    public View RootView => Parent is View p ? p.RootView : this;
    public IBinder WindowToken => RootView as IBinder;
    internal bool HasClickHandler => Click != null;

    public void SetPadding(int left, int top, int right, int bottom) => (PaddingLeft, PaddingTop, PaddingRight, PaddingBottom) = (left, top, right, bottom);
    public void SetBackgroundResource(int resid) => BackgroundResource = resid;
    private IOnTouchListener _touchListener;
    public void SetOnTouchListener(IOnTouchListener l) => _touchListener = l;
    /// <summary>
    /// Only the touch listener sees the event in this stub, even when the view is disabled; Android
    /// also hands an unconsumed event to the view's own onTouchEvent.
    /// </summary>
    public virtual bool DispatchTouchEvent(MotionEvent e) => _touchListener?.OnTouch(this, e) == true;

    public void RequestLayout() => AndroidDevice.ScheduleLayout();

    private IOnApplyWindowInsetsListener _insetsListener;
    public void SetOnApplyWindowInsetsListener(IOnApplyWindowInsetsListener l) => _insetsListener = l;
    internal void ApplyInsets(WindowInsets insets) => _insetsListener?.OnApplyWindowInsets(this, insets);

    /// <summary>
    /// Does nothing in this stub; Android schedules a redraw of the view.
    /// </summary>
    public void Invalidate()
    {
    }

    /// <summary>
    /// Does nothing in this stub; Android updates the drawable state of the view's background and
    /// other drawables.
    /// </summary>
    public void RefreshDrawableState()
    {
    }

    public virtual bool PerformClick()
    {
        Click?.Invoke(this, EventArgs.Empty);
        return Click != null;
    }

    public View FindViewById(int id) => id == 0 ? null : Descendants().FirstOrDefault(v => v.Id == id);
    public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
    public View FindViewWithTag(Java.Lang.Object tag) => Descendants().FirstOrDefault(v => Equals(v.Tag, tag));
    public void GetHitRect(Rect outRect) => outRect.Set(Left, Top, Right, Bottom);

    public void GetWindowVisibleDisplayFrame(Rect outRect)
    {
        var m = AndroidDevice.Metrics();
        outRect.Set(0, AndroidDevice.StatusBarHeight, m.WidthPixels, m.HeightPixels - AndroidDevice.KeyboardHeight);
    }

    internal IEnumerable<View> Descendants() => new[] { this }.Concat((this as ViewGroup)?.Children.SelectMany(c => c.Descendants()) ?? Enumerable.Empty<View>());

    // Gives the view its bounds (relative to its parent); LayoutChange fires when they change.
    internal void Layout(int l, int t, int r, int b)
    {
        var old = (Left, Top, Right, Bottom);
        (Left, Top, Right, Bottom) = (l, t, r, b);
        if (old != (l, t, r, b))
            LayoutChange?.Invoke(this, new LayoutChangeEventArgs());
        (this as ViewGroup)?.LayoutChildren();
    }

    // Applies the standard attributes of a layout element.
    internal virtual void ApplyXml(XmlAttributeSet a)
    {
        Id = AppResources.Ref(a.Android("id"));
        Tag = a.Android("tag");
        Enabled = a.Android("enabled") != "false";
        Visibility = a.Android("visibility") switch
        {
            "gone" => ViewStates.Gone,
            "invisible" => ViewStates.Invisible,
            _ => ViewStates.Visible,
        };
        BackgroundResource = AppResources.Ref(a.Android("background"));
    }

    // One line for the screen dump, or null for a plain container.
    internal virtual string Describe()
    {
        var name = AppResources.Name("Id", Id);
        return name == null && this is ViewGroup && !HasClickHandler ? null
            : GetType().Name + (name == null ? "" : " #" + name) + (HasClickHandler ? " (tap)" : "") + (Enabled ? "" : " (disabled)");
    }

    public interface IOnTouchListener
    {
        bool OnTouch(View v, MotionEvent e);
    }

    public interface IOnApplyWindowInsetsListener
    {
        WindowInsets OnApplyWindowInsets(View v, WindowInsets insets);
    }

    public class LayoutChangeEventArgs : EventArgs
    {
    }
}

internal interface IGravityParams
{
    int Gravity { get; set; }
}

public class ViewGroup(Context context, IAttributeSet attrs = null) : View(context), IViewParent
{
    private readonly List<View> _children = new();

    public LayoutTransition LayoutTransition { get; set; }
    internal List<View> Children => _children.ToList();

    public void AddView(View child) => AddView(child, -1, null);
    public void AddView(View child, int index) => AddView(child, index, null);
    public void AddView(View child, LayoutParams p) => AddView(child, -1, p);

    public virtual void AddView(View child, int index, LayoutParams p)
    {
        if (child.Parent != null)
            throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
        child.LayoutParameters = p ?? child.LayoutParameters ?? NewParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        _children.Insert(index < 0 ? _children.Count : index, child);
        child.Parent = this;
    }

    public virtual void RemoveView(View view)
    {
        if (_children.Remove(view))
        {
            view.Parent = null;
            RequestLayout();
        }
    }

    public void RemoveAllViews() => _children.ToList().ForEach(RemoveView);

    internal virtual LayoutParams NewParams(int width, int height) => new MarginLayoutParams(width, height);

    // Every child gets the whole box, or the fixed size its params ask for; Gone ones get none.
    internal virtual void LayoutChildren()
    {
        foreach (var c in Children)
            LayoutChild(c, 0, 0, Width, Height);
    }

    internal static void LayoutChild(View c, int l, int t, int r, int b)
    {
        var lp = c.LayoutParameters;
        var gone = c.Visibility == ViewStates.Gone;
        c.Layout(l, t, gone ? l : lp?.Width >= 0 ? l + lp.Width : r, gone ? t : lp?.Height >= 0 ? t + lp.Height : b);
    }

    internal override void ApplyXml(XmlAttributeSet a)
    {
        base.ApplyXml(a);
        LayoutTransition = a.Android("animateLayoutChanges") == "true" ? new LayoutTransition() : null;
    }

    public class LayoutParams(int width, int height) : Java.Lang.Object
    {
        public const int MatchParent = -1;
        public const int WrapContent = -2;

        public int Width { get; set; } = width;
        public int Height { get; set; } = height;
    }

    public class MarginLayoutParams(int width, int height) : LayoutParams(width, height)
    {
        public int TopMargin { get; set; }
        public int BottomMargin { get; set; }

        /// <summary>
        /// In this stub only top and bottom are kept and left and right are dropped; Android stores
        /// all four margins.
        /// </summary>
        public void SetMargins(int left, int top, int right, int bottom) => (TopMargin, BottomMargin) = (top, bottom);
    }
}

// The root of a window: the status bar on top, then the content frame (above the keyboard when the window resizes).
internal class DecorView(Context context, Window window) : Android.Widget.FrameLayout(context), IBinder
{
    internal readonly Window Window = window;
    internal int KeyboardInset;

    internal override void LayoutChildren()
    {
        foreach (var c in Children)
        {
            var content = c == Window.ContentParent;
            LayoutChild(c, 0, content ? AndroidDevice.StatusBarHeight : 0, Width, Height - (content ? KeyboardInset : 0));
        }
    }

    internal override string Describe() => null;
}

public class Window : Java.Lang.Object
{
    internal readonly Android.Widget.FrameLayout ContentParent;

    internal Window(Context context)
    {
        var decor = new DecorView(context, this);
        DecorView = decor;
        ContentParent = new Android.Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
        decor.AddView(ContentParent, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
    }

    public View DecorView { get; }
    public SoftInput SoftInputMode { get; internal set; }
    public Color NavigationBarColor { get; private set; }

    public View FindViewById(int id) => DecorView.FindViewById(id);
    public void SetNavigationBarColor(Color color) => NavigationBarColor = color;
    /// <summary>
    /// In this stub this always returns true and records nothing; Android throws when a feature is
    /// requested after content has been added.
    /// </summary>
    public bool RequestFeature(WindowFeatures feature) => true;

    /// <summary>
    /// Ignored in this stub; Android sets the window's background.
    /// </summary>
    public void SetBackgroundDrawable(Drawable drawable)
    {
    }

    /// <summary>
    /// Ignored in this stub; Android resizes the window to the given width and height.
    /// </summary>
    public void SetLayout(int width, int height)
    {
    }

    internal void Layout(int width, int height, int keyboard)
    {
        ((DecorView)DecorView).KeyboardInset = keyboard;
        DecorView.Layout(0, 0, width, height);
        // Each layout pass hands the status bar's inset to the views that listen for insets.
        foreach (var v in DecorView.Descendants().ToList())
            v.ApplyInsets(new WindowInsets(0, AndroidDevice.StatusBarHeight, 0, 0));
    }
}

public class WindowManagerLayoutParams() : ViewGroup.LayoutParams(MatchParent, MatchParent)
{
}

public interface IWindowManager
{
    Display DefaultDisplay { get; }
}

internal class WindowManagerImpl : Java.Lang.Object, IWindowManager
{
    public Display DefaultDisplay { get; } = new();
}

public class Display : Java.Lang.Object
{
    /// <summary>
    /// Only density, width and height are copied in this stub; Android also fills the other fields,
    /// such as densityDpi, xdpi, ydpi and scaledDensity.
    /// </summary>
    public void GetMetrics(DisplayMetrics outMetrics)
    {
        var m = AndroidDevice.Metrics();
        (outMetrics.Density, outMetrics.WidthPixels, outMetrics.HeightPixels) = (m.Density, m.WidthPixels, m.HeightPixels);
    }
}

// Builds views from res/layout XML by tag name; android:id names map to the app's Resource.Id.
public class LayoutInflater : Java.Lang.Object
{
    private static Dictionary<string, Type> _types;
    private static Assembly _typesFor;

    protected internal LayoutInflater(Context context)
    {
        Context = context;
    }

    public Context Context { get; }

    // Called for every inflated view once its children are in (the binding inflater binds here).
    internal Action<View, XmlAttributeSet> ViewCreated;

    public static LayoutInflater From(Context context) => context is Android.App.Activity a ? a.LayoutInflater : new LayoutInflater(context);

    public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

    public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
    {
        var name = AppResources.Name("Layout", resource);
        var xml = AppResources.Xml("layout", name) ?? throw new Android.Content.Res.Resources.NotFoundException("Layout resource ID #0x" + resource.ToString("x") + " " + name);
        if (xml.Name.LocalName == "merge")
        {
            // Android also throws when attachToRoot is false; this stub checks only that a root is
            // given.
            AddChildren(xml, root ?? throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true"));
            return root;
        }
        var view = Create(xml);
        var lp = root == null ? null : Params(root, new XmlAttributeSet(xml));
        if (root != null && attachToRoot)
        {
            root.AddView(view, lp);
            return root;
        }
        view.LayoutParameters = lp ?? view.LayoutParameters;
        return view;
    }

    private void AddChildren(XElement xml, ViewGroup parent)
    {
        foreach (var e in xml.Elements())
            parent.AddView(Create(e), Params(parent, new XmlAttributeSet(e)));
    }

    private View Create(XElement e)
    {
        var attrs = new XmlAttributeSet(e);
        var type = Find(e.Name.LocalName) ?? throw new InflateException("Binary XML file: Error inflating class " + e.Name.LocalName);
        View view;
        try
        {
            view = (View)(type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) })?.Invoke(new object[] { Context, attrs })
                ?? type.GetConstructor(new[] { typeof(Context) })?.Invoke(new object[] { Context })
                ?? throw new InflateException("No (Context, IAttributeSet) constructor on " + type));
        }
        catch (TargetInvocationException x)
        {
            throw new InflateException("Binary XML file: Error inflating class " + e.Name.LocalName, x.InnerException);
        }
        view.ApplyXml(attrs);
        if (view is ViewGroup g)
            AddChildren(e, g);
        ViewCreated?.Invoke(view, attrs);
        return view;
    }

    private static ViewGroup.LayoutParams Params(ViewGroup parent, XmlAttributeSet a)
    {
        var lp = parent.NewParams(Size(a.Android("layout_width")), Size(a.Android("layout_height")));
        if (lp is IGravityParams g)
        {
            // Only start, end, left, right and center are read in this stub, and other gravity
            // names such as top, bottom or center_vertical add 0; Android maps all of its gravity
            // names.
            g.Gravity = (a.Android("layout_gravity") ?? "").Split('|').Aggregate(0, (x, s) => x | s switch
            {
                "start" => 0x800003,
                "end" => 0x800005,
                "left" => 3,
                "right" => 5,
                "center" => 17,
                _ => 0,
            });
        }
        return lp;
    }

    // match_parent, wrap_content, "12dp" / "12sp" / "12px" or @dimen, in pixels.
    internal static int Size(string value)
    {
        value = value?.StartsWith("@dimen/") == true ? AppResources.Value("dimen", value.Substring(7)) : value;
        if (value == "match_parent" || value == "fill_parent")
            return ViewGroup.LayoutParams.MatchParent;
        var number = new string((value ?? "").TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
        // In this stub sp is scaled by the display density alone, without the font scale Android
        // applies to sp.
        return !float.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? ViewGroup.LayoutParams.WrapContent
            : value.EndsWith("px") ? (int)f : (int)Math.Round(f * AndroidDevice.Metrics().Density);
    }

    // The view class of a tag: the app's classes by [Register] or full name, SDK classes by Java name.
    private static Type Find(string tag)
    {
        lock (typeof(LayoutInflater))
        {
            if (_types == null || _typesFor != AndroidDevice.AppAssembly)
            {
                _typesFor = AndroidDevice.AppAssembly;
                _types = new Dictionary<string, Type>();
                var sdk = typeof(View).Assembly;
                foreach (var t in (_typesFor?.GetTypes() ?? new Type[0]).Concat(sdk.GetTypes()).Where(t => typeof(View).IsAssignableFrom(t) && t.IsPublic && !t.IsAbstract))
                {
                    var java = t.Namespace?.ToLowerInvariant() + "." + t.Name;
                    var bare = t.Assembly == sdk && (t.Namespace == "Android.Widget" || t.Namespace == "Android.Views" || t.Namespace == "Android.Webkit" || t.Name.StartsWith("Mvx"));
                    foreach (var k in t.GetCustomAttributes<RegisterAttribute>(false).Select(r => r.Name).Concat(new[] { t.FullName, java, "com." + java, bare ? t.Name : null }))
                        _types.TryAdd(k ?? "", t);
                }
            }
            return _types.GetValueOrDefault(tag);
        }
    }
}

// The attributes of a layout element; also handed to view constructors as their IAttributeSet.
internal class XmlAttributeSet : Java.Lang.Object, IAttributeSet
{
    private readonly XAttribute[] _attrs;

    internal XmlAttributeSet(XElement e)
    {
        _attrs = e.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray();
    }

    public string GetAttributeValue(string ns, string name) => _attrs.FirstOrDefault(a => a.Name.LocalName == name && (ns == null || a.Name.NamespaceName == ns))?.Value;

    // An android: attribute.
    internal string Android(string name) => GetAttributeValue("http://schemas.android.com/apk/res/android", name);

    // An attribute by local name in any namespace (app:, local:, android:).
    internal string Get(string name) => GetAttributeValue(null, name);
}
