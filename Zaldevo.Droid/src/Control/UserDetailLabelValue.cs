/*
 * Shows a labelled decimal value for a detail screen, inflated from the DetailLabelValue layout
 * into this LinearLayout. The layout holds a large label/value pair and a small one. Label and
 * Value write into both pairs, and Important picks which pair is shown. Visible shows or collapses
 * the whole control.
 */
using Android.Widget;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Zaldevo.Droid.Control
{
    [Register("Zaldevo.Droid.Control.UserDetailLabelValue")]
    public class UserDetailLabelValue : LinearLayout 
    {
        private View         _layout;
        private TextView     _labelLg;
        private TextView     _valueLg;
        private TextView     _labelSm;
        private TextView     _valueSm;

        private string      _label;
        private decimal     _value;
        private bool        _important;

        public UserDetailLabelValue(Context context) : base(context)
        {
            Init(null);
        }

        public UserDetailLabelValue(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            Init(attrs);
        }

        private void Init(Android.Util.IAttributeSet attrs)
        {
            var inflator = LayoutInflater.From(base.Context);

            // Inflating with this control as the root attaches the content and returns the root,
            // so _layout is the control itself and Visible acts on it.
            _layout      = inflator.Inflate(Resource.Layout.DetailLabelValue, this);
            _labelLg     = _layout.FindViewById<TextView>(Resource.Id.DetailLabelValue_LabelLg);
            _valueLg     = _layout.FindViewById<TextView>(Resource.Id.DetailLabelValue_ValueLg);
            _labelSm     = _layout.FindViewById<TextView>(Resource.Id.DetailLabelValue_LabelSm);
            _valueSm     = _layout.FindViewById<TextView>(Resource.Id.DetailLabelValue_ValueSm);
        }

        public  string      Label
        {
            get
            {
                return _label;
            }
            set
            {
                // Null becomes an empty string, so Label never returns null once it has been set.
                _label           = value == null ? string.Empty : value;
                _labelLg.Text    = _label;
                _labelSm.Text    = _label;
            }
        }

        public  decimal     Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value           = value;
                // Formats with two fixed decimals and the current culture's separator: 3.456 shows
                // as 3.46, and 5 shows as 5.00.
                _valueLg.Text    = value.ToString("0.00");
                _valueSm.Text    = value.ToString("0.00");
            }
        }

        public  bool        Important
        {
            get
            {
                return _important;
            }
            set
            {
                _important = value;

                // After any assignment exactly one pair is visible, and the other is Gone and
                // takes no space. Until Important is set, visibility is whatever the layout
                // declares.
                if (value)
                {
                    _labelLg.Visibility = ViewStates.Visible;
                    _valueLg.Visibility = ViewStates.Visible;

                    _labelSm.Visibility = ViewStates.Gone;
                    _valueSm.Visibility = ViewStates.Gone;
                }
                else
                {
                    _labelLg.Visibility = ViewStates.Gone;
                    _valueLg.Visibility = ViewStates.Gone;

                    _labelSm.Visibility = ViewStates.Visible;
                    _valueSm.Visibility = ViewStates.Visible;
                }
            }
        }

        public  bool        Visible
        {
            get
            {
                // Reports false for both Invisible and Gone.
                return _layout.Visibility == ViewStates.Visible;
            }
            set
            {
                if (value)
                    _layout.Visibility = ViewStates.Visible;
                else
                    _layout.Visibility = ViewStates.Gone;
            }
        }
    }
}
