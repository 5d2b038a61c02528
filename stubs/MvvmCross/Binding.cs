// Stand-in for MvvmCross Binding targets and converters: target bindings, the target binding
// factory registry (with a reflection fallback) and the value converter registry.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;

namespace MvvmCross.Binding
{
    public enum MvxBindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneTime,
        OneWayToSource
    }

    /// <summary>
    /// Helpers of the binding engine: failures go to the console, values are made fit for a
    /// target type, and the registries come from IoC or else from process-wide defaults.
    /// </summary>
    public static class MvxBindingEngine
    {
        public static void Log(string message)
        {
            Console.WriteLine("[Warn] Binding: " + message);
        }

        public static IMvxTargetBindingFactoryRegistry TargetFactories =>
            Mvx.IoCProvider.TryResolve<IMvxTargetBindingFactoryRegistry>(out var registry) ? registry : MvxTargetBindingFactoryRegistry.Default;

        public static IMvxValueConverterRegistry Converters =>
            Mvx.IoCProvider.TryResolve<IMvxValueConverterRegistry>(out var registry) ? registry : MvxValueConverterRegistry.Default;

        /// <summary>
        /// Null becomes the type's default; other values are converted where they do not fit.
        /// </summary>
        public static object MakeSafeValue(object value, Type type)
        {
            if (type == null || type == typeof(object))
                return value;
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            if (type == typeof(string))
                return value.ToString();
            var plain = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (plain.IsEnum)
                    return value is string text ? Enum.Parse(plain, text, true) : Enum.ToObject(plain, value);
                return System.Convert.ChangeType(value, plain, CultureInfo.CurrentCulture);
            }
            catch (Exception)
            {
                return value;
            }
        }
    }
}

namespace MvvmCross.Binding.Bindings.Target
{
    public class MvxTargetChangedEventArgs : EventArgs
    {
        public MvxTargetChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    /// <summary>
    /// The view side of one binding.
    /// </summary>
    public interface IMvxTargetBinding : IDisposable
    {
        Type TargetValueType { get; }
        MvxBindingMode DefaultMode { get; }
        void SetValue(object value);
        void SubscribeToEvents();
        event EventHandler<MvxTargetChangedEventArgs> ValueChanged;
    }

    public abstract class MvxTargetBinding : IMvxTargetBinding
    {
        protected MvxTargetBinding(object target)
        {
            Target = target;
        }

        /// <summary>
        /// Target is held strongly until Dispose clears it, so a view stays reachable for as long
        /// as its undisposed binding is; MvvmCross's own MvxTargetBinding keeps the target through
        /// a WeakReference, so there a collected view also reads as null.
        /// </summary>
        protected object Target { get; private set; }

        public abstract Type TargetValueType { get; }

        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        public abstract void SetValue(object value);

        public virtual void SubscribeToEvents()
        {
        }

        protected void FireValueChanged(object newValue)
        {
            ValueChanged?.Invoke(this, new MvxTargetChangedEventArgs(newValue));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
                Target = null;
        }
    }

    /// <summary>
    /// Makes the value fit TargetValueType and hands it to SetValueImpl (skipped once the
    /// target is gone).
    /// </summary>
    public abstract class MvxConvertingTargetBinding : MvxTargetBinding
    {
        protected MvxConvertingTargetBinding(object target) : base(target)
        {
        }

        public override void SetValue(object value)
        {
            var target = Target;
            if (target == null)
                return;
            SetValueImpl(target, MvxBindingEngine.MakeSafeValue(value, TargetValueType));
        }

        protected abstract void SetValueImpl(object target, object value);
    }

    /// <summary>
    /// Typed base: a target of TTarget receiving values of TValue.
    /// </summary>
    public abstract class MvxConvertingTargetBinding<TTarget, TValue> : MvxTargetBinding where TTarget : class
    {
        protected MvxConvertingTargetBinding(TTarget target) : base(target)
        {
        }

        protected new TTarget Target => base.Target as TTarget;

        public override Type TargetValueType => typeof(TValue);

        public override void SetValue(object value)
        {
            var target = Target;
            if (target == null)
                return;
            SetValueImpl(target, (TValue)MvxBindingEngine.MakeSafeValue(value, typeof(TValue)));
        }

        protected abstract void SetValueImpl(TTarget target, TValue value);
    }

    /// <summary>
    /// Binds a public property by reflection. When the target has an event named
    /// "&lt;Property&gt;Changed" it is two-way: the event reports the property's new value.
    /// </summary>
    public class MvxPropertyInfoTargetBinding : MvxConvertingTargetBinding
    {
        private static readonly MethodInfo _onChangedMethod =
            typeof(MvxPropertyInfoTargetBinding).GetMethod(nameof(OnTargetChanged), BindingFlags.NonPublic | BindingFlags.Instance);
        private readonly EventInfo _changedEvent;
        private Delegate _changedHandler;

        public MvxPropertyInfoTargetBinding(object target, PropertyInfo targetPropertyInfo) : base(target)
        {
            TargetPropertyInfo = targetPropertyInfo;
            _changedEvent = target?.GetType().GetEvent(targetPropertyInfo.Name + "Changed");
        }

        protected PropertyInfo TargetPropertyInfo { get; }

        public override Type TargetValueType => TargetPropertyInfo.PropertyType;

        public override MvxBindingMode DefaultMode => _changedEvent != null ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay;

        protected override void SetValueImpl(object target, object value)
        {
            TargetPropertyInfo.SetValue(target, value);
        }

        public override void SubscribeToEvents()
        {
            if (_changedEvent == null || _changedHandler != null || Target == null)
                return;
            _changedHandler = Delegate.CreateDelegate(_changedEvent.EventHandlerType, this, _onChangedMethod);
            _changedEvent.AddEventHandler(Target, _changedHandler);
        }

        private void OnTargetChanged(object sender, EventArgs args)
        {
            var target = Target;
            if (target != null)
                FireValueChanged(TargetPropertyInfo.GetValue(target));
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && _changedHandler != null && Target != null)
                _changedEvent.RemoveEventHandler(Target, _changedHandler);
            _changedHandler = null;
            base.Dispose(isDisposing);
        }
    }

    public class MvxPropertyInfoTargetBinding<T> : MvxPropertyInfoTargetBinding where T : class
    {
        public MvxPropertyInfoTargetBinding(object target, PropertyInfo targetPropertyInfo) : base(target, targetPropertyInfo)
        {
        }

        protected T View => Target as T;
    }
}

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public interface IMvxTargetBindingFactoryRegistry
    {
        void RegisterCustomBindingFactory<TView>(string name, Func<TView, IMvxTargetBinding> creator) where TView : class;

        /// <summary>
        /// Uses the factory registered for the name on the closest type of target, else a
        /// property binding by reflection; false when neither exists.
        /// </summary>
        bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding);
    }

    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        private readonly List<(Type ViewType, string Name, Func<object, IMvxTargetBinding> Creator)> _factories =
            new List<(Type, string, Func<object, IMvxTargetBinding>)>();
        private readonly object _lock = new object();

        /// <summary>
        /// Used by the binding engine when IoC has no registry.
        /// </summary>
        public static MvxTargetBindingFactoryRegistry Default { get; } = new MvxTargetBindingFactoryRegistry();

        public void RegisterCustomBindingFactory<TView>(string name, Func<TView, IMvxTargetBinding> creator) where TView : class
        {
            lock (_lock)
            {
                _factories.Add((typeof(TView), name, target => creator((TView)target)));
            }
        }

        public bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding)
        {
            binding = null;
            if (target == null || string.IsNullOrEmpty(targetName))
                return false;
            Func<object, IMvxTargetBinding> creator;
            lock (_lock)
            {
                creator = _factories
                    .Select((f, index) => (f, index))
                    .Where(x => x.f.Name == targetName && x.f.ViewType.IsInstanceOfType(target))
                    .OrderByDescending(x => Depth(x.f.ViewType))
                    .ThenByDescending(x => x.index)
                    .Select(x => x.f.Creator)
                    .FirstOrDefault();
            }
            if (creator != null)
            {
                binding = creator(target);
                return binding != null;
            }
            var property = target.GetType().GetProperty(targetName, BindingFlags.Public | BindingFlags.Instance);
            if (property == null)
                return false;
            binding = new MvxPropertyInfoTargetBinding(target, property);
            return true;
        }

        private static int Depth(Type type)
        {
            var depth = type.IsInterface ? 0 : 1;
            for (var t = type.BaseType; t != null; t = t.BaseType)
                depth++;
            return depth;
        }
    }
}

namespace MvvmCross.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public interface IMvxValueConverterRegistry
    {
        void AddOrOverwrite(string name, IMvxValueConverter converter);
        IMvxValueConverter Find(string name);
    }

    public class MvxValueConverterRegistry : IMvxValueConverterRegistry
    {
        private readonly Dictionary<string, IMvxValueConverter> _converters = new Dictionary<string, IMvxValueConverter>();
        private readonly object _lock = new object();

        /// <summary>
        /// Used by the binding engine when IoC has no registry.
        /// </summary>
        public static MvxValueConverterRegistry Default { get; } = new MvxValueConverterRegistry();

        public void AddOrOverwrite(string name, IMvxValueConverter converter)
        {
            lock (_lock)
            {
                _converters[name] = converter;
            }
        }

        public IMvxValueConverter Find(string name)
        {
            lock (_lock)
            {
                return name != null && _converters.TryGetValue(name, out var converter) ? converter : null;
            }
        }
    }
}
