// Stand-in for Mono.Android's Android.Widget: layouts, text and image views, buttons, progress
// bars, and list views with their adapters (a list builds one row view per item, so rows can be
// found and tapped). CompoundButton, SeekBar, RadioGroup and RatingBar only keep their values.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget;

public class FrameLayout(Context context, IAttributeSet attrs) : ViewGroup(context, attrs)
{
    public FrameLayout(Context context) : this(context, null)
    {
    }

    internal override ViewGroup.LayoutParams NewParams(int width, int height) => new LayoutParams(width, height);

    public new class LayoutParams(int width, int height) : MarginLayoutParams(width, height)
    {
    }
}

public class LinearLayout(Context context, IAttributeSet attrs) : ViewGroup(context, attrs)
{
    public LinearLayout(Context context) : this(context, null)
    {
    }

    internal override ViewGroup.LayoutParams NewParams(int width, int height) => new LayoutParams(width, height);

    public new class LayoutParams(int width, int height) : MarginLayoutParams(width, height)
    {
    }
}

public class TextView : View
{
    private string _text = "";

    public TextView(Context context) : base(context)
    {
    }

    public TextView(Context context, IAttributeSet attrs) : base(context)
    {
    }

    public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context)
    {
    }

    public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context)
    {
    }

    protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(null)
    {
    }

    // Raised when the text changes, as typing raises it; two-way bindings listen here.
    public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
    public string Hint { get; set; }

    public string Text
    {
        get => _text;
        set
        {
            // The change event fires only when the new text differs from the old, unlike Android,
            // whose setText notifies text watchers even when the text is the same.
            var changed = _text != (value ?? "");
            _text = value ?? "";
            if (changed)
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
        }
    }

    /// <summary>
    /// Empty in this stub, so the text size is never stored, unlike Android, which applies the size
    /// to the view.
    /// </summary>
    public void SetTextSize(ComplexUnitType unit, float size)
    {
    }

    internal override void ApplyXml(XmlAttributeSet a)
    {
        base.ApplyXml(a);
        _text = AppResources.Text(a.Android("text")) ?? "";
        Hint = AppResources.Text(a.Android("hint"));
    }

    internal override string Describe() => base.Describe() + " \"" + Text + "\"";
}

public class EditText(Context context, IAttributeSet attrs) : TextView(context, attrs)
{
}

public class Button(Context context, IAttributeSet attrs) : TextView(context, attrs)
{
}

public class CompoundButton(Context context, IAttributeSet attrs) : Button(context, attrs)
{
    public event EventHandler<CheckedChangeEventArgs> CheckedChange;
    /// <summary>
    /// Setting Checked never raises CheckedChange in this stub, unlike Android, which notifies the
    /// listener when the checked state changes.
    /// </summary>
    public bool Checked { get; set; }

    public class CheckedChangeEventArgs : EventArgs
    {
    }
}

public class ImageView : View
{
    public ImageView(Context context) : base(context)
    {
    }

    public ImageView(Context context, IAttributeSet attrs) : base(context)
    {
    }

    public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context)
    {
    }

    protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(null)
    {
    }

    // The image resource set last (0 when a drawable was set instead).
    public int ImageResource { get; private set; }

    public void SetImageResource(int resId) => ImageResource = resId;
    /// <summary>
    /// The drawable is ignored and only ImageResource is reset to 0, unlike Android, which shows
    /// the drawable.
    /// </summary>
    public void SetImageDrawable(Drawable drawable) => ImageResource = 0;

    internal override void ApplyXml(XmlAttributeSet a)
    {
        base.ApplyXml(a);
        ImageResource = AppResources.Ref(a.Android("src") ?? a.Get("srcCompat"));
    }

    internal override string Describe() => base.Describe() + (AppResources.Name("Drawable", ImageResource) is string image ? " [" + image + "]" : "");
}

public class ProgressBar(Context context, IAttributeSet attrs) : View(context)
{
    /// <summary>
    /// Progress is stored as given, with no clamping, unlike Android, which keeps progress within
    /// the bar's minimum and maximum.
    /// </summary>
    public int Progress { get; set; }
}

public class SeekBar(Context context, IAttributeSet attrs) : ProgressBar(context, attrs)
{
    /// <summary>
    /// Nothing in this stub raises ProgressChanged, unlike Android, where setting the progress
    /// notifies the listener.
    /// </summary>
    public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

    public class ProgressChangedEventArgs : EventArgs
    {
    }
}

public class RatingBar(Context context, IAttributeSet attrs) : ProgressBar(context, attrs)
{
    public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;
    /// <summary>
    /// Rating is only stored and RatingBarChange is never raised, unlike Android, where setting the
    /// rating updates the progress and notifies the listener.
    /// </summary>
    public float Rating { get; set; }

    public class RatingBarChangeEventArgs : EventArgs
    {
    }
}

public class RadioGroup(Context context, IAttributeSet attrs) : LinearLayout(context, attrs)
{
    public event EventHandler<CheckedChangeEventArgs> CheckedChange;

    /// <summary>
    /// Empty in this stub, so no button is checked and CheckedChange is not raised, unlike Android.
    /// </summary>
    public void Check(int id)
    {
    }

    public class CheckedChangeEventArgs : EventArgs
    {
        /// <summary>
        /// This is always 0 here because nothing sets it, unlike Android, which reports the id of
        /// the checked button.
        /// </summary>
        public int CheckedId { get; }
    }
}

public abstract class DataSetObserver : Java.Lang.Object
{
    public abstract void OnChanged();
}

internal sealed class ActionObserver(Action action) : DataSetObserver
{
    public override void OnChanged() => action();
}

public interface IListAdapter
{
    int Count { get; }
    long GetItemId(int position);
    View GetView(int position, View convertView, ViewGroup parent);
    void RegisterDataSetObserver(DataSetObserver observer);
}

public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
{
    private readonly List<DataSetObserver> _observers = new();

    public abstract int Count { get; }
    public abstract Java.Lang.Object GetItem(int position);
    public abstract long GetItemId(int position);
    public abstract View GetView(int position, View convertView, ViewGroup parent);
    public void RegisterDataSetObserver(DataSetObserver observer) => _observers.Add(observer);
    public void NotifyDataSetChanged() => _observers.ToList().ForEach(o => o.OnChanged());
}

public abstract class BaseAdapter<T> : BaseAdapter
{
    public abstract T this[int position] { get; }
    public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Wrap(this[position]);
}

public interface IExpandableListAdapter
{
    int GroupCount { get; }
    int GetChildrenCount(int groupPosition);
    long GetGroupId(int groupPosition);
    long GetChildId(int groupPosition, int childPosition);
    View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
    View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
    void RegisterDataSetObserver(DataSetObserver observer);
}

public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
{
    private readonly List<DataSetObserver> _observers = new();

    public abstract int GroupCount { get; }
    public abstract int GetChildrenCount(int groupPosition);
    public abstract Java.Lang.Object GetGroup(int groupPosition);
    public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
    public abstract long GetGroupId(int groupPosition);
    public abstract long GetChildId(int groupPosition, int childPosition);
    public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
    public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
    public void RegisterDataSetObserver(DataSetObserver observer) => _observers.Add(observer);
    public void NotifyDataSetChanged() => _observers.ToList().ForEach(o => o.OnChanged());
}

public abstract class AdapterView(Context context, IAttributeSet attrs) : ViewGroup(context, attrs)
{
    public event EventHandler<ItemClickEventArgs> ItemClick;

    /// <summary>
    /// Empty in this stub, so the row's checked state is not recorded, unlike Android.
    /// </summary>
    public void SetItemChecked(int position, bool value)
    {
    }

    internal virtual void PerformRowClick(View row) => ItemClick?.Invoke(this, new ItemClickEventArgs((int)row.RowPosition));

    // Rebuilds the row views from the adapter, on the main looper.
    internal void Refresh() => AndroidDevice.Post(() =>
    {
        RemoveAllViews();
        foreach (var (row, position) in BuildRows().Where(r => r.row != null))
        {
            (row.RowOf, row.RowPosition) = (this, position);
            AddView(row);
        }
    });

    internal abstract IEnumerable<(View row, object position)> BuildRows();

    internal override string Describe() => base.Describe() ?? GetType().Name;

    public class ItemClickEventArgs(int position) : EventArgs
    {
        public int Position { get; } = position;
    }
}

public class ListView(Context context, IAttributeSet attrs) : AdapterView(context, attrs)
{
    private IListAdapter _adapter;

    public virtual IListAdapter Adapter
    {
        get => _adapter;
        set
        {
            _adapter = value;
            _adapter?.RegisterDataSetObserver(new ActionObserver(Refresh));
            Refresh();
        }
    }

    /// <summary>
    /// A view is built for every item, always with a null convertView, unlike Android, which builds
    /// only the visible rows and reuses views that are recycled.
    /// </summary>
    internal override IEnumerable<(View, object)> BuildRows() => Enumerable.Range(0, _adapter?.Count ?? 0).Select(i => (_adapter.GetView(i, null, this), (object)i));
}

// Groups and the children of expanded groups are its rows; a group tap toggles the group.
public class ExpandableListView(Context context, IAttributeSet attrs) : ListView(context, attrs)
{
    private readonly HashSet<int> _expanded = new();
    private IExpandableListAdapter _adapter;
    private IOnGroupClickListener _groupClick;

    public event EventHandler<GroupExpandEventArgs> GroupExpand;
    public event EventHandler<GroupCollapseEventArgs> GroupCollapse;
    public event EventHandler<ChildClickEventArgs> ChildClick;
    // A handler leaves the group as it is unless it sets Handled to false.
    public event EventHandler<GroupClickEventArgs> GroupClick;
    public IExpandableListAdapter ExpandableListAdapter => _adapter;

    // The flattened rows: groups and shown children.
    public override IListAdapter Adapter
    {
        get => new FlatAdapter(this);
        set => throw new InvalidOperationException("For ExpandableListView, use setAdapter(ExpandableListAdapter) instead of setAdapter(ListAdapter)");
    }

    public void SetAdapter(IExpandableListAdapter adapter)
    {
        _adapter = adapter;
        _adapter.RegisterDataSetObserver(new ActionObserver(Refresh));
        Refresh();
    }

    public void SetOnGroupClickListener(IOnGroupClickListener listener) => _groupClick = listener;
    public bool IsGroupExpanded(int groupPosition) => _expanded.Contains(groupPosition);

    public bool ExpandGroup(int groupPosition)
    {
        if (!_expanded.Add(groupPosition))
            return false;
        GroupExpand?.Invoke(this, new GroupExpandEventArgs(groupPosition));
        Refresh();
        return true;
    }

    public bool CollapseGroup(int groupPosition)
    {
        if (!_expanded.Remove(groupPosition))
            return false;
        GroupCollapse?.Invoke(this, new GroupCollapseEventArgs(groupPosition));
        Refresh();
        return true;
    }

    public static long GetPackedPositionForChild(int groupPosition, int childPosition) => unchecked((long)(0x8000000000000000UL | ((ulong)groupPosition << 32) | (uint)childPosition));
    public static long GetPackedPositionForGroup(int groupPosition) => (long)groupPosition << 32;

    public int GetFlatListPosition(long packedPosition) => Rows((int)((packedPosition >> 32) & 0x7FFFFFFF)) + (packedPosition < 0 ? 1 + (int)(packedPosition & 0xFFFFFFFF) : 0);

    private int Rows(int groups) => Enumerable.Range(0, groups).Sum(g => 1 + (IsGroupExpanded(g) ? _adapter.GetChildrenCount(g) : 0));

    internal override void PerformRowClick(View row)
    {
        if (row.RowPosition is int group)
        {
            var args = new GroupClickEventArgs(group);
            var handled = _groupClick?.OnGroupClick(this, row, group, _adapter.GetGroupId(group)) == true;
            GroupClick?.Invoke(this, args);
            if (!handled && (GroupClick == null || !args.Handled) && !CollapseGroup(group))
                ExpandGroup(group);
            return;
        }
        var (g, c) = ((int, int))row.RowPosition;
        ChildClick?.Invoke(this, new ChildClickEventArgs(g, c));
    }

    internal override IEnumerable<(View, object)> BuildRows()
    {
        for (var g = 0; g < (_adapter?.GroupCount ?? 0); g++)
        {
            var count = IsGroupExpanded(g) ? _adapter.GetChildrenCount(g) : 0;
            yield return (_adapter.GetGroupView(g, IsGroupExpanded(g), null, this), g);
            for (var c = 0; c < count; c++)
                yield return (_adapter.GetChildView(g, c, c == count - 1, null, this), (g, c));
        }
    }

    private sealed class FlatAdapter(ExpandableListView list) : BaseAdapter
    {
        public override int Count => list.Rows(list._adapter?.GroupCount ?? 0);
        /// <summary>
        /// GetItem and GetView give null for every position, unlike Android's flattened adapter,
        /// which returns the group or child item and its view.
        /// </summary>
        public override Java.Lang.Object GetItem(int position) => null;
        public override long GetItemId(int position) => position;
        public override View GetView(int position, View convertView, ViewGroup parent) => null;
    }

    public interface IOnGroupClickListener
    {
        bool OnGroupClick(ExpandableListView parent, View clickedView, int groupPosition, long id);
    }

    public class GroupExpandEventArgs(int groupPosition) : EventArgs
    {
        public int GroupPosition { get; } = groupPosition;
    }

    public class GroupCollapseEventArgs(int groupPosition) : EventArgs
    {
        public int GroupPosition { get; } = groupPosition;
    }

    public class GroupClickEventArgs(int groupPosition) : EventArgs
    {
        public bool Handled { get; set; } = true;
        public int GroupPosition { get; } = groupPosition;
    }

    public class ChildClickEventArgs(int groupPosition, int childPosition) : EventArgs
    {
        public int GroupPosition { get; } = groupPosition;
        public int ChildPosition { get; } = childPosition;
    }
}
