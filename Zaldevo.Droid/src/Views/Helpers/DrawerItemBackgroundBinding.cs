using Android.Widget;
using MvvmCross.Platforms.Android.Binding.Target;

namespace Zaldevo.Droid.Views.Helpers
{
    /// <summary>
    /// Custom MvvmCross target binding for a LinearLayout in the drawer. It takes a bool from the
    /// view model and applies a drawable as the layout's background.
    /// </summary>
    public class DrawerItemBackgroundBinding : MvxAndroidTargetBinding<LinearLayout, bool>
    {
        /// <summary>
        /// Name that binding registration and layout binding expressions use to refer to this
        /// target property.
        /// </summary>
        public const string BindingPropertyName = "ItemBackground";
        private readonly LinearLayout _layout;

        public DrawerItemBackgroundBinding(LinearLayout target)
            : base(target)
        {
            _layout = target;
        }

        /// <summary>
        /// Runs on each value the binding pushes. It works on the layout captured in the
        /// constructor rather than the target parameter.
        /// </summary>
        protected override void SetValueImpl(LinearLayout target, bool value)
        {
            _layout.SetBackgroundResource(value ? Resource.Drawable.drawer_item_press : Resource.Drawable.drawer_item_press);
        }
    }
}
