/*
 * An AppCompatImageView with two bindable properties. IsVisible shows the view or hides it while
 * keeping its layout space. Icon stores a drawable resource id and loads that drawable. The
 * Register attributes expose the class and its constructors to Java so layouts can inflate it, and
 * the handle constructor lets the runtime wrap an existing Java instance.
 */
using Android.Content;
using AndroidX.AppCompat.Widget;
using Android.Runtime;
using Android.Util;
using System;

namespace Zaldevo.Droid.Control
{
    [Register("Zaldevo.Droid.Control.Image")]
    public class Image : AppCompatImageView
    {
        private bool _isVisible = true;
        /// <summary>
        /// -1 means no icon has been set through Icon; images set by other means are not reflected
        /// here.
        /// </summary>
        private int _icon = -1;

        public Image(Context context) : base(context)
        {
        }

        [Register(".ctor", "(Landroid/content/Context;Landroid/util/AttributeSet;)V", "")]
        public Image(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        [Register(".ctor", "(Landroid/content/Context;Landroid/util/AttributeSet;I)V", "")]
        public Image(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected Image(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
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
					// Invisible rather than Gone, so hiding keeps the space the image takes.
					this.Visibility = Android.Views.ViewStates.Invisible;
				}
            }
        }

        public int Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                // value must be a drawable resource id, since it is passed straight to
                // SetImageResource.
                _icon = value;
                this.SetImageResource(value);
            }
        }
    }
}
