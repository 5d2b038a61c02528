/*
 * Lists the five places a badge can sit relative to its target: the four corners and the center.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views.Animations;
using Android.Widget;
using Java.Lang;
using System.Drawing;
using Rect = Android.Graphics.Rect;
using RectF = Android.Graphics.RectF;
using View = Android.Views.View;
using FrameLayout = Android.Widget.FrameLayout;
using Android.Views;
using Java.Util;

namespace Zaldevo.Droid.Control
{
    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no named position.
    /// </summary>
    public enum BadgeViewPosition
    {
        TopLeft = 1,
        TopRight = 2,
        BottomLeft = 3,
        BottomRight = 4,
        Center = 5
    }
}
