using Android.Content;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using Zaldevo.Core.ViewModels.Menu;

namespace Zaldevo.Droid.Views.Helpers
{
    /// <summary>
    /// Adapter of the drawer menus. Choosing a child runs the menu's SelectItemCommand; choosing
    /// a group without children runs its SelectGroupCommand, and a group with children just opens.
    /// The menu view model is the data context of the fragment's binding context.
    /// </summary>
    public class DrawerExpandableListAdapter : MvxExpandableListAdapter
    {
        private readonly IMvxAndroidBindingContext _bindingContext;

        public DrawerExpandableListAdapter(Context context, IMvxAndroidBindingContext bindingContext)
            : base(context, bindingContext)
        {
            _bindingContext = bindingContext;
        }

        private MenuViewModel Menu => _bindingContext?.DataContext as MenuViewModel;

        /// <summary>
        /// Marks the child as chosen and runs its menu action.
        /// </summary>
        public void CheckItem(ExpandableListView list, int groupPosition, int childPosition)
        {
            var group = GetRawGroup(groupPosition) as MenuItemViewModel;
            if (group == null || childPosition < 0 || childPosition >= group.Items.Count)
                return;

            var flat = list.GetFlatListPosition(ExpandableListView.GetPackedPositionForChild(groupPosition, childPosition));
            list.SetItemChecked(flat, true);

            Menu?.SelectItemCommand.ExecuteAsync(group.Items[childPosition]);
        }

        /// <summary>
        /// A group without children is a menu entry of its own: it runs and folds back, so the
        /// next tap runs it again.
        /// </summary>
        public void OnGroupExpand(ExpandableListView list, int groupPosition)
        {
            var group = GetRawGroup(groupPosition) as MenuItemViewModel;
            if (group == null || group.Items.Count > 0)
                return;

            list.CollapseGroup(groupPosition);
            Menu?.SelectGroupCommand.ExecuteAsync(group);
        }

        /// <summary>
        /// Folding a group runs nothing; the fragment has already cleared its Expanded flag.
        /// </summary>
        public void OnGroupCollapse(ExpandableListView list, int groupPosition)
        {
        }
    }
}
