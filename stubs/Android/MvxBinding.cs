// Stand-in for MvvmCross.Platforms.Android: the binding context that inflates layouts with their
// local:MvxBind bound, the Click and Text target bindings, and the bindable expandable list
// view with its adapter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Target;

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        /// <summary>
        /// Inflates the layout, binding each view's local:MvxBind text to this context.
        /// </summary>
        View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot = false);
    }

    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        private readonly Context _context;

        public MvxAndroidBindingContext(Context context, object dataContext = null) : base(dataContext)
        {
            _context = context;
        }

        /// <summary>
        /// The context inflating on this thread (list views take it for their adapter).
        /// </summary>
        [ThreadStatic]
        internal static IMvxAndroidBindingContext Current;

        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot = false)
        {
            var inflater = new LayoutInflater(_context)
            {
                ViewCreated = (view, attrs) =>
                {
                    var text = attrs.Get("MvxBind");
                    if (!string.IsNullOrWhiteSpace(text))
                        this.AddBindings(view, text);
                }
            };
            var outer = Current;
            Current = this;
            try
            {
                return inflater.Inflate(resourceId, viewGroup, attachToRoot);
            }
            finally
            {
                Current = outer;
            }
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup, bool attachToRoot = false)
        {
            return ((IMvxAndroidBindingContext)owner.BindingContext).BindingInflate(resourceId, viewGroup, attachToRoot);
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding
{
    /// <summary>
    /// The Android target bindings; list ItemsSource is a plain property, bound by reflection.
    /// </summary>
    public static class MvxAndroidBindingBuilder
    {
        /// <summary>
        /// Registers only Click, Text and Visible; MvvmCross registers many more Android target
        /// bindings.
        /// </summary>
        public static void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterCustomBindingFactory<View>("Click", view => new MvxViewClickBinding(view));
            registry.RegisterCustomBindingFactory<TextView>("Text", view => new MvxTextViewTextBinding(view));
            registry.RegisterCustomBindingFactory<View>("Visible", view => new MvxViewVisibleBinding(view));
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding.Target
{
    public abstract class MvxAndroidTargetBinding<TTarget, TValue> : MvvmCross.Binding.Bindings.Target.MvxConvertingTargetBinding<TTarget, TValue>
        where TTarget : class
    {
        protected MvxAndroidTargetBinding(TTarget target) : base(target)
        {
        }
    }

    /// <summary>
    /// A click runs the bound command when it can execute.
    /// </summary>
    public class MvxViewClickBinding : MvxAndroidTargetBinding<View, ICommand>
    {
        private ICommand _command;

        public MvxViewClickBinding(View view) : base(view)
        {
            view.Click += OnClick;
        }

        /// <summary>
        /// Only stores the command; MvvmCross also sets the view's Enabled from CanExecute and
        /// follows CanExecuteChanged, which this does not.
        /// </summary>
        protected override void SetValueImpl(View target, ICommand value)
        {
            _command = value;
        }

        private void OnClick(object sender, EventArgs args)
        {
            if (_command != null && _command.CanExecute(null))
                _command.Execute(null);
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && Target != null)
                Target.Click -= OnClick;
            base.Dispose(isDisposing);
        }
    }

    /// <summary>
    /// View.Visibility from a bool: true shows the view, false makes it Gone.
    /// </summary>
    public class MvxViewVisibleBinding : MvxAndroidTargetBinding<View, bool>
    {
        public MvxViewVisibleBinding(View view) : base(view)
        {
        }

        protected override void SetValueImpl(View target, bool value)
        {
            target.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
        }
    }

    /// <summary>
    /// TextView.Text one-way; an EditText is two-way through its text-changed event.
    /// </summary>
    public class MvxTextViewTextBinding : MvxAndroidTargetBinding<TextView, string>
    {
        private bool _subscribed;

        public MvxTextViewTextBinding(TextView view) : base(view)
        {
        }

        public override MvxBindingMode DefaultMode => Target is EditText ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay;

        protected override void SetValueImpl(TextView target, string value)
        {
            target.Text = value;
        }

        public override void SubscribeToEvents()
        {
            if (Target is EditText edit && !_subscribed)
            {
                edit.AfterTextChanged += OnTextChanged;
                _subscribed = true;
            }
        }

        private void OnTextChanged(object sender, AfterTextChangedEventArgs args)
        {
            FireValueChanged(Target?.Text);
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && _subscribed && Target != null)
                Target.AfterTextChanged -= OnTextChanged;
            base.Dispose(isDisposing);
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding.Views
{
    /// <summary>
    /// Groups are the items of ItemsSource (followed when it is INotifyCollectionChanged); a
    /// group's children are its own items. Each row is its template bound to its item.
    /// </summary>
    public class MvxExpandableListAdapter : BaseExpandableListAdapter
    {
        // A row view keeps its binding context alive.
        private static readonly ConditionalWeakTable<View, IMvxBindingContext> _rowContexts = new ConditionalWeakTable<View, IMvxBindingContext>();
        private readonly Context _context;
        private IEnumerable _itemsSource;

        /// <summary>
        /// The binding context argument is not kept; each row gets its own new context on its item
        /// instead.
        /// </summary>
        public MvxExpandableListAdapter(Context context, IMvxAndroidBindingContext bindingContext)
        {
            _context = context;
        }

        public int GroupTemplateId { get; set; }
        public int ItemTemplateId { get; set; }

        public IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                if (_itemsSource is INotifyCollectionChanged old)
                    old.CollectionChanged -= OnCollectionChanged;
                _itemsSource = value;
                if (_itemsSource is INotifyCollectionChanged added)
                    added.CollectionChanged += OnCollectionChanged;
                NotifyDataSetChanged();
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) => NotifyDataSetChanged();

        private IEnumerable<object> Groups => _itemsSource?.Cast<object>() ?? Enumerable.Empty<object>();

        private IEnumerable<object> Children(int groupPosition) => (GetRawGroup(groupPosition) as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();

        public object GetRawGroup(int groupPosition) => Groups.ElementAtOrDefault(groupPosition);

        public object GetRawItem(int groupPosition, int childPosition) => Children(groupPosition).ElementAtOrDefault(childPosition);

        public override int GroupCount => Groups.Count();
        public override int GetChildrenCount(int groupPosition) => Children(groupPosition).Count();
        public override Java.Lang.Object GetGroup(int groupPosition) => Java.Lang.Object.Wrap(GetRawGroup(groupPosition));
        public override Java.Lang.Object GetChild(int groupPosition, int childPosition) => Java.Lang.Object.Wrap(GetRawItem(groupPosition, childPosition));
        public override long GetGroupId(int groupPosition) => groupPosition;
        public override long GetChildId(int groupPosition, int childPosition) => childPosition;

        /// <summary>
        /// convertView is never reused: every call inflates and binds a new row, where MvvmCross
        /// rebinds a recycled row.
        /// </summary>
        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
            => Row(GroupTemplateId, GetRawGroup(groupPosition), parent);

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
            => Row(ItemTemplateId, GetRawItem(groupPosition, childPosition), parent);

        private View Row(int templateId, object item, ViewGroup parent)
        {
            var rowContext = new MvxAndroidBindingContext(_context, item);
            var view = rowContext.BindingInflate(templateId, parent);
            _rowContexts.AddOrUpdate(view, rowContext);
            return view;
        }
    }

    /// <summary>
    /// Rows from local:MvxGroupItemTemplate and local:MvxItemTemplate ("@layout/x").
    /// </summary>
    public class MvxExpandableListView : ExpandableListView
    {
        public MvxExpandableListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            SetAdapter(new MvxExpandableListAdapter(context, MvxAndroidBindingContext.Current)
            {
                GroupTemplateId = AppResources.Ref(attrs.GetAttributeValue(null, "MvxGroupItemTemplate")),
                ItemTemplateId = AppResources.Ref(attrs.GetAttributeValue(null, "MvxItemTemplate"))
            });
        }

        private MvxExpandableListAdapter ThisAdapter => (MvxExpandableListAdapter)ExpandableListAdapter;

        public int GroupTemplateId => ThisAdapter.GroupTemplateId;
        public int ItemTemplateId => ThisAdapter.ItemTemplateId;

        public IEnumerable ItemsSource
        {
            get => ThisAdapter.ItemsSource;
            set => ThisAdapter.ItemsSource = value;
        }
    }
}
