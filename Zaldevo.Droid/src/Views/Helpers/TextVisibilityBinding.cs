/*
 * Binds a boolean view-model value to the IsVisible property of a Text control, one way from
 * source to view by default. SetValueImpl pushes each value into the control. SubscribeToEvents
 * and Dispose set and clear a flag that records subscription state. HandleIsVisibleChanged reports
 * the control's current visibility through FireValueChanged.
 */
using System;
using System.Reflection;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using Zaldevo.Droid.Control;

namespace Zaldevo.Droid.Views.Helpers
{
    public class TextVisibilityBinding : MvxPropertyInfoTargetBinding<Text>
    {
        private bool _subscribed;

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public TextVisibilityBinding(object target, PropertyInfo targetPropertyInfo) : base(target, targetPropertyInfo)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            Text view = target as Text;
            if (view == null)
                return;

            // The value is unboxed as bool, so a null or non-boolean source value throws instead
            // of being ignored.
            view.IsVisible = (bool)value;
        }

        public override void SubscribeToEvents()
        {
            var view = View;
            if (view == null)
                return;

            _subscribed = true;
        }

        private void HandleIsVisibleChanged(object sender, EventArgs e)
        {
            var view = View;
            if (view == null)
                return;

            FireValueChanged(view.IsVisible);
        }

        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);

            if (isDisposing && View != null && _subscribed)
            {
                _subscribed = false;
            }
        }
    }
}
