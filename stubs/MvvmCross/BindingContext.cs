// Stand-in for MvvmCross BindingContext: binding contexts, the fluent binding set, the MvxBind
// text parser and the binding that joins a source path on the data context to a target binding.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Converters;
using MvvmCross.WeakSubscription;

namespace MvvmCross.Binding.Bindings
{
    /// <summary>
    /// A binding that follows its context's DataContext.
    /// </summary>
    public interface IMvxUpdateableBinding : IDisposable
    {
        object DataContext { get; set; }
    }

    /// <summary>
    /// What one binding joins: target name, source path, mode and converter.
    /// </summary>
    public class MvxBindingDescription
    {
        public string TargetName { get; set; }
        public string SourcePath { get; set; }
        public MvxBindingMode Mode { get; set; }
        public string ConverterName { get; set; }
        public IMvxValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }

        /// <summary>
        /// Parses MvxBind text: "Target Path, Converter=Name, ConverterParameter=Value,
        /// Mode=TwoWay; Target2 Path2". Values may be quoted with ' or ".
        /// </summary>
        public static List<MvxBindingDescription> Parse(string bindingText)
        {
            var result = new List<MvxBindingDescription>();
            foreach (var part in Split(bindingText ?? "", ';'))
            {
                var items = Split(part, ',');
                if (items.Count == 0)
                    continue;
                var head = items[0].Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
                var description = new MvxBindingDescription
                {
                    TargetName = head[0],
                    SourcePath = head.Length > 1 ? Unquote(head[1]) : ""
                };
                foreach (var item in items.Skip(1))
                {
                    var pair = item.Split(new[] { '=' }, 2);
                    var key = pair[0].Trim();
                    var value = pair.Length > 1 ? Unquote(pair[1]) : "";
                    if (key.Equals("Converter", StringComparison.OrdinalIgnoreCase))
                        description.ConverterName = value;
                    else if (key.Equals("ConverterParameter", StringComparison.OrdinalIgnoreCase))
                        description.ConverterParameter = value;
                    else if (key.Equals("Mode", StringComparison.OrdinalIgnoreCase) && Enum.TryParse(value, true, out MvxBindingMode mode))
                        description.Mode = mode;
                    else
                        MvxBindingEngine.Log("ignored '" + item.Trim() + "' in '" + bindingText + "'");
                }
                result.Add(description);
            }
            return result;
        }

        private static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            char quote = '\0';
            foreach (var c in text)
            {
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == separator)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            parts.Add(current.ToString());
            return parts.Where(p => p.Trim().Length > 0).ToList();
        }

        private static string Unquote(string value)
        {
            value = value.Trim();
            if (value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0])
                return value.Substring(1, value.Length - 2);
            return value;
        }
    }

    /// <summary>
    /// Joins a dotted source path on the data context to a target binding. The path follows
    /// INotifyPropertyChanged at every level; an empty path or "." is the data context itself.
    /// Failures are written to the console and the update is skipped.
    /// </summary>
    public class MvxFullBinding : IMvxUpdateableBinding
    {
        private readonly MvxBindingDescription _description;
        private readonly string[] _path;
        private readonly List<MvxNotifyPropertyChangedEventSubscription> _subscriptions = new List<MvxNotifyPropertyChangedEventSubscription>();
        private readonly MvxBindingMode _mode;
        private IMvxTargetBinding _targetBinding;
        private object _dataContext;
        private bool _updating;

        public MvxFullBinding(object target, MvxBindingDescription description)
        {
            _description = description;
            var path = description.SourcePath?.Trim() ?? "";
            // The path is split on dots only. An indexed step such as Items[0], which MvvmCross
            // source paths accept, stays one name here, so reflection finds no such property and
            // the path walk logs and stops there.
            _path = path == "" || path == "." ? new string[0] : path.Split('.').Select(p => p.Trim()).ToArray();
            if (description.Converter == null && !string.IsNullOrEmpty(description.ConverterName))
            {
                description.Converter = MvxBindingEngine.Converters.Find(description.ConverterName);
                if (description.Converter == null)
                    MvxBindingEngine.Log("no converter named " + description.ConverterName);
            }
            try
            {
                if (!MvxBindingEngine.TargetFactories.TryCreateBinding(target, description.TargetName, out _targetBinding))
                {
                    MvxBindingEngine.Log("no target " + description.TargetName + " on " + target?.GetType().Name);
                    return;
                }
                _mode = description.Mode != MvxBindingMode.Default ? description.Mode
                    : _targetBinding.DefaultMode == MvxBindingMode.Default ? MvxBindingMode.OneWay : _targetBinding.DefaultMode;
                if (_mode == MvxBindingMode.TwoWay || _mode == MvxBindingMode.OneWayToSource)
                {
                    _targetBinding.ValueChanged += OnTargetValueChanged;
                    _targetBinding.SubscribeToEvents();
                }
            }
            catch (Exception e)
            {
                MvxBindingEngine.Log("cannot bind " + description.TargetName + " on " + target?.GetType().Name + ": " + e.Message);
                _targetBinding = null;
            }
        }

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                Subscribe();
                if (_mode != MvxBindingMode.OneWayToSource)
                    UpdateTarget();
            }
        }

        public void Dispose()
        {
            Unsubscribe();
            if (_targetBinding != null)
            {
                _targetBinding.ValueChanged -= OnTargetValueChanged;
                _targetBinding.Dispose();
                _targetBinding = null;
            }
        }

        /// <summary>
        /// Subscribes to every object along the path (not for OneTime or OneWayToSource).
        /// </summary>
        private void Subscribe()
        {
            Unsubscribe();
            if (_targetBinding == null || _mode == MvxBindingMode.OneTime || _mode == MvxBindingMode.OneWayToSource)
                return;
            var current = _dataContext;
            for (var i = 0; i < _path.Length && current != null; i++)
            {
                var name = _path[i];
                if (current is INotifyPropertyChanged notifying)
                {
                    _subscriptions.Add(notifying.WeakSubscribe((sender, args) =>
                    {
                        if (string.IsNullOrEmpty(args.PropertyName) || args.PropertyName == name)
                            OnSourceChanged();
                    }));
                }
                var property = current.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                current = property?.GetValue(current);
            }
        }

        private void Unsubscribe()
        {
            foreach (var subscription in _subscriptions)
                subscription.Dispose();
            _subscriptions.Clear();
        }

        private void OnSourceChanged()
        {
            if (_updating)
                return;
            Subscribe();
            UpdateTarget();
        }

        /// <summary>
        /// Walks the path. False (after a console line) when a property is missing; a null on
        /// the way gives null.
        /// </summary>
        private bool TryGetSource(int depth, out object value, out PropertyInfo last)
        {
            value = _dataContext;
            last = null;
            for (var i = 0; i < depth; i++)
            {
                if (value == null)
                    return true;
                last = value.GetType().GetProperty(_path[i], BindingFlags.Public | BindingFlags.Instance);
                if (last == null)
                {
                    MvxBindingEngine.Log("no property " + _path[i] + " on " + value.GetType().Name);
                    return false;
                }
                value = last.GetValue(value);
            }
            return true;
        }

        private void UpdateTarget()
        {
            if (_targetBinding == null || _dataContext == null)
                return;
            try
            {
                if (!TryGetSource(_path.Length, out var value, out _))
                    return;
                if (_description.Converter != null)
                    value = _description.Converter.Convert(value, _targetBinding.TargetValueType, _description.ConverterParameter, CultureInfo.CurrentUICulture);
                _updating = true;
                _targetBinding.SetValue(value);
            }
            catch (Exception e)
            {
                MvxBindingEngine.Log("setting " + _description.TargetName + " from " + _description.SourcePath + " failed: " + e.Message);
            }
            finally
            {
                _updating = false;
            }
        }

        private void OnTargetValueChanged(object sender, MvxTargetChangedEventArgs args)
        {
            if (_updating || _dataContext == null || _path.Length == 0)
                return;
            try
            {
                if (!TryGetSource(_path.Length - 1, out var owner, out _) || owner == null)
                    return;
                var property = owner.GetType().GetProperty(_path[_path.Length - 1], BindingFlags.Public | BindingFlags.Instance);
                if (property == null || !property.CanWrite)
                {
                    MvxBindingEngine.Log("no writable property " + _path[_path.Length - 1] + " on " + owner.GetType().Name);
                    return;
                }
                var value = args.Value;
                if (_description.Converter != null)
                    value = _description.Converter.ConvertBack(value, property.PropertyType, _description.ConverterParameter, CultureInfo.CurrentUICulture);
                _updating = true;
                property.SetValue(owner, MvxBindingEngine.MakeSafeValue(value, property.PropertyType));
            }
            catch (Exception e)
            {
                MvxBindingEngine.Log("setting " + _description.SourcePath + " from " + _description.TargetName + " failed: " + e.Message);
            }
            finally
            {
                _updating = false;
            }
        }
    }
}

namespace MvvmCross.Binding.BindingContext
{
    using MvvmCross.Binding.Bindings;

    public interface IMvxBindingContext : IDisposable
    {
        object DataContext { get; set; }
        event EventHandler DataContextChanged;
        void RegisterBinding(object target, IDisposable binding);
        void ClearBindings(object target);
        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    /// <summary>
    /// Holds the bindings of one view tree; setting DataContext rebinds every registered
    /// IMvxUpdateableBinding to the new source.
    /// </summary>
    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<(object Target, IDisposable Binding)> _bindings = new List<(object, IDisposable)>();
        private readonly object _lock = new object();
        private object _dataContext;

        public MvxBindingContext() : this(null)
        {
        }

        public MvxBindingContext(object dataContext)
        {
            _dataContext = dataContext;
        }

        public event EventHandler DataContextChanged;

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                foreach (var binding in Snapshot().OfType<IMvxUpdateableBinding>())
                    binding.DataContext = value;
                DataContextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Keeps the binding; an IMvxUpdateableBinding is given the current DataContext.
        /// </summary>
        public void RegisterBinding(object target, IDisposable binding)
        {
            lock (_lock)
            {
                _bindings.Add((target, binding));
            }
            if (binding is IMvxUpdateableBinding updateable)
                updateable.DataContext = _dataContext;
        }

        public void ClearBindings(object target)
        {
            List<IDisposable> removed;
            lock (_lock)
            {
                removed = _bindings.Where(b => ReferenceEquals(b.Target, target)).Select(b => b.Binding).ToList();
                _bindings.RemoveAll(b => ReferenceEquals(b.Target, target));
            }
            removed.ForEach(b => b.Dispose());
        }

        public void ClearAllBindings()
        {
            var all = Snapshot();
            lock (_lock)
            {
                _bindings.Clear();
            }
            all.ForEach(b => b.Dispose());
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
                ClearAllBindings();
        }

        private List<IDisposable> Snapshot()
        {
            lock (_lock)
            {
                return _bindings.Select(b => b.Binding).ToList();
            }
        }
    }

    /// <summary>
    /// Linker-only type.
    /// </summary>
    public class MvxTaskBasedBindingContext : MvxBindingContext
    {
    }

    public static class MvxBindingContextExtensions
    {
        /// <summary>
        /// Binds target by MvxBind text to the context's DataContext (and whatever DataContext
        /// is set later).
        /// </summary>
        public static void AddBindings(this IMvxBindingContext context, object target, string bindingText)
        {
            foreach (var description in MvxBindingDescription.Parse(bindingText))
                context.RegisterBinding(target, new MvxFullBinding(target, description));
        }

        public static MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>(this TTarget target)
            where TTarget : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescriptionSet<TTarget, TSource>(target);
        }
    }

    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> where TOwningTarget : class, IMvxBindingContextOwner
    {
        private readonly TOwningTarget _owner;
        private readonly List<(object Target, MvxBindingDescription Description)> _descriptions = new List<(object, MvxBindingDescription)>();

        public MvxFluentBindingDescriptionSet(TOwningTarget owner)
        {
            _owner = owner;
        }

        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget) where TChildTarget : class
        {
            var description = new MvxBindingDescription();
            _descriptions.Add((childTarget, description));
            return new MvxFluentBindingDescription<TChildTarget, TSource>(description);
        }

        /// <summary>
        /// Creates the bindings in the owner's binding context.
        /// </summary>
        public void Apply()
        {
            var context = _owner.BindingContext;
            if (context == null)
            {
                MvxBindingEngine.Log(typeof(TOwningTarget).Name + " has no binding context");
                return;
            }
            foreach (var (target, description) in _descriptions)
            {
                // A binding with no For is logged and skipped here. MvvmCross instead uses the
                // default binding name registered for the view's type.
                if (string.IsNullOrEmpty(description.TargetName))
                    MvxBindingEngine.Log("no For(...) on a binding of " + target?.GetType().Name);
                else
                    context.RegisterBinding(target, new MvxFullBinding(target, description));
            }
            _descriptions.Clear();
        }
    }

    public class MvxFluentBindingDescription<TTarget, TSource> where TTarget : class
    {
        private readonly MvxBindingDescription _description;

        public MvxFluentBindingDescription(MvxBindingDescription description)
        {
            _description = description;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(string targetName)
        {
            _description.TargetName = targetName;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty)
        {
            return For(PathOf(targetProperty.Body));
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(string sourcePath)
        {
            _description.SourcePath = sourcePath;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty)
        {
            return To(PathOf(sourceProperty.Body));
        }

        public MvxFluentBindingDescription<TTarget, TSource> OneWay()
        {
            _description.Mode = MvxBindingMode.OneWay;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> TwoWay()
        {
            _description.Mode = MvxBindingMode.TwoWay;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(string converterName, object converterParameter = null)
        {
            _description.ConverterName = converterName;
            _description.ConverterParameter = converterParameter;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(IMvxValueConverter converter, object converterParameter = null)
        {
            _description.Converter = converter;
            _description.ConverterParameter = converterParameter;
            return this;
        }

        /// <summary>
        /// x => x.A.B gives "A.B"; x => x gives "".
        /// </summary>
        private static string PathOf(Expression body)
        {
            var names = new List<string>();
            if (body is UnaryExpression unary)
                body = unary.Operand;
            while (body is MemberExpression member)
            {
                names.Insert(0, member.Member.Name);
                body = member.Expression;
            }
            return string.Join(".", names);
        }
    }
}
