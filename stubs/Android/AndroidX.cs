// Stand-in for the AndroidX and Material bindings the app uses besides fragments: AppCompat
// (activity, action bar, toolbar, drawer toggle, image views), DrawerLayout, CardView,
// ConstraintLayout, GravityCompat and Material's NavigationView.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;

namespace AndroidX.Core.View
{
    public static class GravityCompat
    {
        public const int Start = 0x800003;
        public const int End = 0x800005;
    }
}

namespace AndroidX.AppCompat.Graphics.Drawable
{
    public class DrawerArrowDrawable(Context context) : Android.Graphics.Drawables.Drawable
    {
        public const int ArrowDirectionEnd = 3;

        public int Direction { get; set; }
        public float Progress { get; set; }

        public void SetVerticalMirror(bool verticalMirror)
        {
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar(Context context, IAttributeSet attrs) : ViewGroup(context, attrs)
    {
        // Raised by a tap on the navigation (drawer) button: the host calls PerformNavigationClick.
        public event EventHandler NavigationClick;

        public void PerformNavigationClick() => AndroidDevice.RunOnMain(() => NavigationClick?.Invoke(this, EventArgs.Empty));

        internal override ViewGroup.LayoutParams NewParams(int width, int height) => new LayoutParams(width, height);

        public new class LayoutParams(int width, int height) : MarginLayoutParams(width, height)
        {
            /// <summary>
            /// The gravity argument is dropped here; the AndroidX constructor keeps it as the
            /// params' gravity.
            /// </summary>
            public LayoutParams(int gravity) : this(WrapContent, MatchParent)
            {
            }
        }
    }

    public class AppCompatImageView : ImageView
    {
        public AppCompatImageView(Context context) : base(context)
        {
        }

        public AppCompatImageView(Context context, IAttributeSet attrs) : base(context)
        {
        }

        public AppCompatImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context)
        {
        }

        protected AppCompatImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(null)
        {
        }
    }

    /// <summary>
    /// Extends ImageView here, not ImageButton as in AppCompat.
    /// </summary>
    public class AppCompatImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : ImageView(context)
    {
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        /// <summary>
        /// Ignores the toolbar and makes an empty ActionBar, where AppCompat makes the toolbar the
        /// action bar, showing its title and menu.
        /// </summary>
        public void SetSupportActionBar(Toolbar toolbar) => SupportActionBar = new ActionBar();
    }

    public class ActionBar : Java.Lang.Object
    {
    }

    // Opens and closes the start drawer from the toolbar's navigation button.
    public class ActionBarDrawerToggle : Java.Lang.Object, AndroidX.DrawerLayout.Widget.DrawerLayout.IDrawerListener
    {
        public ActionBarDrawerToggle(Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            toolbar.NavigationClick += (s, e) =>
            {
                if (drawerLayout.IsDrawerOpen(GravityCompat.Start))
                    drawerLayout.CloseDrawer(GravityCompat.Start);
                else
                    drawerLayout.OpenDrawer(GravityCompat.Start);
            };
        }

        /// <summary>
        /// Empty here, like the listener methods below; in AndroidX these keep the navigation icon
        /// and arrow in step with the drawer.
        /// </summary>
        public void SyncState()
        {
        }

        public void OnDrawerSlide(View drawerView, float slideOffset)
        {
        }

        public void OnDrawerOpened(View drawerView)
        {
        }

        public void OnDrawerClosed(View drawerView)
        {
        }

        public void OnDrawerStateChanged(int newState)
        {
        }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    // Children with layout_gravity start or end are drawers; they open and close (and the listeners
    // hear of it) on the main looper's next turn, after the slide.
    public class DrawerLayout(Context context, IAttributeSet attrs) : ViewGroup(context, attrs)
    {
        private readonly List<IDrawerListener> _listeners = new();
        private readonly HashSet<View> _open = new();

        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;
        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;
        internal bool AnyOpen => _open.Count > 0;

        public void AddDrawerListener(IDrawerListener listener) => _listeners.Add(listener);
        public bool IsDrawerOpen(int gravity) => _open.Contains(Drawer(gravity));
        public void OpenDrawer(int gravity) => Move(Drawer(gravity), true);
        public void CloseDrawer(int gravity) => Move(Drawer(gravity), false);
        public void CloseDrawers() => _open.ToList().ForEach(d => Move(d, false));
        internal bool IsShown(View child) => !(child.LayoutParameters is LayoutParams lp && lp.Gravity != 0) || _open.Contains(child);

        /// <summary>
        /// Compares only the low three bits (3 left, 5 right), so Start is always the left child;
        /// AndroidX resolves start and end by layout direction.
        /// </summary>
        private View Drawer(int gravity) => Children.FirstOrDefault(c => ((c.LayoutParameters as LayoutParams)?.Gravity & 7) == (gravity & 7))
            ?? throw new ArgumentException("No drawer view found with gravity " + ((gravity & 7) == 3 ? "LEFT" : "RIGHT"));

        private void Move(View drawer, bool open) => AndroidDevice.Post(() =>
        {
            if ((open ? _open.Add(drawer) : _open.Remove(drawer)) == false)
                return;
            foreach (var l in _listeners.ToList())
            {
                // One slide straight to 1 or 0 and a single idle state (0) per move, where
                // AndroidX animates through many offsets and the dragging and settling states.
                l.OnDrawerSlide(drawer, open ? 1 : 0);
                if (open)
                    l.OnDrawerOpened(drawer);
                else
                    l.OnDrawerClosed(drawer);
                l.OnDrawerStateChanged(0);
            }
            if (open)
                DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(drawer));
            else
                DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(drawer));
        });

        internal override ViewGroup.LayoutParams NewParams(int width, int height) => new LayoutParams(width, height);

        public interface IDrawerListener
        {
            void OnDrawerSlide(View drawerView, float slideOffset);
            void OnDrawerOpened(View drawerView);
            void OnDrawerClosed(View drawerView);
            void OnDrawerStateChanged(int newState);
        }

        public class DrawerOpenedEventArgs(View drawerView) : EventArgs
        {
            public View DrawerView { get; } = drawerView;
        }

        public class DrawerClosedEventArgs(View drawerView) : EventArgs
        {
            public View DrawerView { get; } = drawerView;
        }

        public new class LayoutParams(int width, int height) : MarginLayoutParams(width, height), IGravityParams
        {
            public int Gravity { get; set; }
        }
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView(Context context, IAttributeSet attrs) : FrameLayout(context, attrs)
    {
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout(Context context, IAttributeSet attrs) : ViewGroup(context, attrs)
    {
    }
}

namespace Google.Android.Material.Navigation
{
    // A drawer panel with a menu (app:menu) whose items a tap selects.
    public class NavigationView(Context context, IAttributeSet attrs) : FrameLayout(context, attrs)
    {
        private IOnNavigationItemSelectedListener _listener;

        public IMenu Menu { get; private set; } = new global::Android.Views.Menu();

        public void SetNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener) => _listener = listener;

        /// <summary>
        /// The listener's result is ignored here; in Material a true result marks the tapped item
        /// as checked.
        /// </summary>
        internal void PerformItemSelected(IMenuItem item) => _listener?.OnNavigationItemSelected(item);

        internal override void ApplyXml(XmlAttributeSet a)
        {
            base.ApplyXml(a);
            Menu = a.Get("menu") is string menu ? global::Android.Views.Menu.Inflate(menu) : Menu;
        }

        internal override string Describe() => (base.Describe() ?? "NavigationView") + " menu ["
            + string.Join(", ", Enumerable.Range(0, Menu.Size()).Select(Menu.GetItem).Select(i => AppResources.Name("Id", i.ItemId) + " \"" + i.Title + "\"")) + "]";

        public interface IOnNavigationItemSelectedListener
        {
            bool OnNavigationItemSelected(IMenuItem menuItem);
        }
    }
}
