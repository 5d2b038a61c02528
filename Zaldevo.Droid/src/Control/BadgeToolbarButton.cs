/*
 * A compound toolbar button that shows an icon, a label that holds either a caption or a formatted
 * amount with a currency, and a numeric badge. The constructors inflate the badge layout into this
 * view and hide the badge. Setting Text, Value or IsValueHidden rebuilds the label through one
 * shared routine, so the label always reflects all three together. Currency is only read during
 * that rebuild, so it must be set before one of those three for a change to show.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using System;

namespace Zaldevo.Droid.Control
{
    /// <summary>
    /// Registered under the Java name "Zaldevo.Droid.Control.ToolbarButton", so layout XML must use
    /// that name, not the C# class name.
    /// </summary>
    [Register("Zaldevo.Droid.Control.ToolbarButton")]
    public class BadgeToolbarButton : LinearLayout
    {
        private ImageView _icon;
        private View _layout;
        private TextView _label;
        private TextView _badgeView;

        private string _text;
        private decimal? _value;
        private bool _hideValue;

        private int _resid;
        private int _count;

        public BadgeToolbarButton(Context context)
           : base(context)
        {
            Init(null);
        }

        public BadgeToolbarButton(Context context, IAttributeSet attrs)
           : base(context, attrs)
        {
            Init(attrs);
        }

        /// <summary>
        /// Inflates Button_Badge with this view as the parent and caches the label, icon and badge
        /// views. Every other member uses these cached views, so both constructors run this first.
        /// </summary>
        private void Init(IAttributeSet attrs)
        {
            var inflater = LayoutInflater.From(Context);

            _layout = inflater.Inflate(Zaldevo.Droid.Resource.Layout.Button_Badge, this);
            _label = _layout.FindViewById<TextView>(Resource.Id.label);
            _icon = _layout.FindViewById<ImageView>(Resource.Id.icon);
            _badgeView = _layout.FindViewById<TextView>(Resource.Id.hud_badge);
            _badgeView.Visibility = Android.Views.ViewStates.Gone;
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                SetTextAndSize();
            }
        }

        /// <summary>
        /// Shows the amount when Value is set and not hidden, otherwise the Text caption. For
        /// amounts the font size depends on size. For example, 12.5 becomes "12.50" plus Currency
        /// at 9sp, and 12345.5 becomes "12345.50" plus Currency at 8sp. Above 999999 the caption is
        /// shown instead at 9sp.
        /// </summary>
        private void SetTextAndSize()
        {
            var max1 = 9999;
            var max2 = 999999;
            if (_value.HasValue && !_hideValue)
            {
                var t = _value.Value.ToString("F2");
                // Amounts below 9999 use 9sp and amounts from 9999 up to 999999 use 8sp. Larger
                // amounts get their size in the branch below.
                if (_value < max1)
                {
                    _label.SetTextSize(Android.Util.ComplexUnitType.Sp, 9);
                }
                else if (_value <= max2)
                {
                    _label.SetTextSize(Android.Util.ComplexUnitType.Sp, 8);
                }

                if (_value > max2)
                {
                    _label.Text = _text;
                    _label.SetTextSize(Android.Util.ComplexUnitType.Sp, 9);
                }
                else
                    _label.Text = t + " " + Currency;
            }
            else
            {
                _label.Text = _text;
                _label.SetTextSize(Android.Util.ComplexUnitType.Sp, 9);
            }
        }

        public decimal? Value
        {
            get { return _value; }
            set
            {
                _value = value;
                SetTextAndSize();
            }
        }

        public string Currency { get; set; }

        public bool IsValueHidden
        {
            get { return _hideValue; }
            set
            {
                _hideValue = value;
                SetTextAndSize();
            }
        }

        public int Icon
        {
            get { return _resid; }
            set
            {
                _resid = value;
                _icon.SetImageResource(value);
            }
        }

        /// <summary>
        /// Only a positive count shows the badge. Null, zero or a negative value hides it and
        /// stores 0, so the getter never returns null.
        /// </summary>
        public Int32? Count
        {
            get { return _count; }
            set
            {
                if (value.HasValue && value > 0)
                {
                    _badgeView.Visibility = Android.Views.ViewStates.Visible;
                    _badgeView.Text = value.ToString();
                    _count = value.Value;
                }
                else
                {
                    _badgeView.Visibility = Android.Views.ViewStates.Gone;
                    _count = 0;
                }
            }
        }

        /// <summary>
        /// False maps to Gone rather than Invisible, so a hidden button takes no space in the
        /// toolbar.
        /// </summary>
        public bool Visible
        {
            get => Visibility == ViewStates.Visible;

            set
            {
                if (value)
                {
                    Visibility = ViewStates.Visible;
                }
                else
                {
                    Visibility = ViewStates.Gone;
                }
                RefreshDrawableState();
            }
        }
    }
}
