// Stand-in for the small Mono.Android namespaces: Android.Graphics(.Drawables), Android.Util,
// Android.Net(.Http), Android.Text, Android.Animation, Android.Provider, Android.Views.InputMethods
// and the framework's R (Android.Resource). Nothing is drawn or animated.
using System;
using System.Globalization;
using System.Linq;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;

namespace Android.Graphics
{
    public struct Color(int argb)
    {
        public static Color Transparent => new Color(0);
        public int ToArgb() => argb;

        // #RRGGBB or #AARRGGBB.
        public static Color ParseColor(string s) => new Color(unchecked((int)(uint.Parse(s.TrimStart('#'), NumberStyles.HexNumber) | (s.Length == 7 ? 0xFF000000 : 0))));
    }

    public class Rect(int left, int top, int right, int bottom) : Java.Lang.Object
    {
        public Rect() : this(0, 0, 0, 0)
        {
        }

        public int Left { get; private set; } = left;
        public int Top { get; private set; } = top;
        public int Right { get; private set; } = right;
        public int Bottom { get; private set; } = bottom;
        public bool Contains(int x, int y) => x >= Left && x < Right && y >= Top && y < Bottom;
        public void Set(int left, int top, int right, int bottom) => (Left, Top, Right, Bottom) = (left, top, right, bottom);
    }

    public class RectF : Java.Lang.Object
    {
    }

    public class Bitmap : Java.Lang.Object
    {
        // Stand-in only: the resource it was decoded from.
        public int ResourceId { get; internal set; }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// No image is decoded: the bitmap only records the id, whereas Android reads the resource
        /// and returns null when it cannot decode it.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id) => new Bitmap { ResourceId = id };
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable(Color color) : Drawable
    {
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string name);
    }

    public enum ComplexUnitType
    {
        Sp = 2,
    }

    // Lines go to the device's log (AndroidDevice.Logcat).
    public static class Log
    {
        public static int Debug(string tag, string msg) => AndroidDevice.AddLog("D/" + tag + ": " + msg);
        public static int Info(string tag, string msg) => AndroidDevice.AddLog("I/" + tag + ": " + msg);
        public static int Error(string tag, string msg) => AndroidDevice.AddLog("E/" + tag + ": " + msg);
    }

    public class TypedValue : Java.Lang.Object
    {
        public int ResourceId { get; set; }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}

namespace Android.Net
{
    // A URI as parsed from a string ("tel:1", "mailto:a@b", "https://...").
    public class Uri(string text) : Java.Lang.Object
    {
        public static Uri Parse(string uriString) => new Uri(uriString);
        public string Scheme => text.Contains(':') && char.IsLetter(text[0]) ? text.Substring(0, text.IndexOf(':')) : null;
        public override string ToString() => text;
    }
}

namespace Android.Net.Http
{
    public class SslError : Java.Lang.Object
    {
        public int PrimaryError { get; }
    }
}

namespace Android.Text
{
    public class AfterTextChangedEventArgs : EventArgs
    {
    }
}

namespace Android.Provider
{
    internal static class Placeholder
    {
    }
}

namespace Android.Animation
{
    public enum LayoutTransitionType
    {
        Changing = 4,
    }

    public class LayoutTransition : Java.Lang.Object
    {
        public void EnableTransitionType(LayoutTransitionType type)
        {
        }

        public void SetAnimateParentHierarchy(bool animate)
        {
        }

        public void SetDuration(long duration)
        {
        }
    }

    public abstract class Animator : Java.Lang.Object
    {
        public event EventHandler AnimationEnd;

        protected void RaiseEnd() => AnimationEnd?.Invoke(this, EventArgs.Empty);
    }

    // Jumps to its last value on the next turn of the main looper, then ends.
    public class ValueAnimator(int[] values) : Animator
    {
        public event EventHandler<AnimatorUpdateEventArgs> Update;
        public Java.Lang.Object AnimatedValue { get; private set; }

        public static ValueAnimator OfInt(params int[] values) => new ValueAnimator(values);

        public ValueAnimator SetDuration(long duration) => this;

        public void Start() => AndroidDevice.Post(() =>
        {
            AnimatedValue = values.Last();
            Update?.Invoke(this, new AnimatorUpdateEventArgs());
            RaiseEnd();
        });

        public class AnimatorUpdateEventArgs : EventArgs
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
    }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// The token is not checked, so the keyboard is hidden whatever window it names, unlike
        /// Android, which acts only for the window that holds input focus.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            AndroidDevice.SetKeyboard(false);
            return true;
        }
    }
}

namespace Android.Views.Animations
{
    internal static class Placeholder
    {
    }
}

namespace Android
{
    // The framework's own resource ids (android.R).
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 0x01020002;
        }

        public sealed class Style
        {
            public const int Theme = 0x01030005;
        }
    }
}
