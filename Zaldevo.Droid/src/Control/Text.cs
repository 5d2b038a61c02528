/*
 * A TextView with an IsVisible property that maps true to Visible and false to Invisible, so
 * hidden text still takes its layout space. The constructors match TextView's: the Register
 * attributes let layouts inflate the class by its Java name, the four-argument form is tied to API
 * 21, and the handle constructor lets the runtime wrap an existing Java instance.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Color = Android.Graphics.Color;
using System;

namespace Zaldevo.Droid.Control
{
    [Register("Zaldevo.Droid.Control.Text")]
    public class Text : TextView
    {
        /// <summary>
        /// Starts as true without reading the view's actual Visibility, so a view that its layout
        /// hides at first still reports true.
        /// </summary>
        private Boolean _isVisible = true;

        public Text(Context context) : base(context)
        {
        }

        [Register(".ctor", "(Landroid/content/Context;Landroid/util/AttributeSet;)V", "")]
        public Text(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        [Register(".ctor", "(Landroid/content/Context;Landroid/util/AttributeSet;I)V", "")]
        public Text(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        [Register(".ctor", "(Landroid/content/Context;Landroid/util/AttributeSet;II)V", "", ApiSince = 21)]
        public Text(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected Text(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Boolean IsVisible
        {
            get
            {
                return _isVisible;
            }

            set
            {
                _isVisible = value;

				if (value == true)
				{
					this.Visibility = Android.Views.ViewStates.Visible;
				}
				else
				{
					this.Visibility = Android.Views.ViewStates.Invisible;
				}
            }
        }
    }
}
