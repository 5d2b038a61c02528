/*
 * Drives a side drawer whose root view is a NavigationView bound to a UserViewModel: an account
 * list, a menu list with a custom adapter, a header arrow and an eye icon. OnCreateView wires
 * every view event, subscribes weakly to the view model, binds the close-drawer interaction and
 * the menu items, and then picks the account-detail state from the screen orientation.
 * OnViewCreated then makes the arrow icon and its Tag match that state. Later changes come back
 * through ViewModelPropertyChanged, which shows or hides the drawer and re-syncs the arrow. A
 * touch released outside the navigation view's hit rectangle hides the panel.
 */
using System;
using System.ComponentModel;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Zaldevo.Core.ViewModels.Main;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Google.Android.Material.Navigation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using Zaldevo.Core.Service;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using Zaldevo.Core.ViewModels.Menu;
using Zaldevo.Droid.Resources.Strings;
using Zaldevo.Droid.Views.Helpers;
using IMenuItem = Android.Views.IMenuItem;
using Math = System.Math;

namespace Zaldevo.Droid.Views.Menu
{
    [MvvmCross.Platforms.Android.Presenters.Attributes.MvxFragmentPresentation(typeof(MainContainerViewModel), Resource.Id.navigation_frame, AddToBackStack = false)]
    public class UserFragment : BaseFragment<UserViewModel>, NavigationView.IOnNavigationItemSelectedListener, View.IOnTouchListener, ExpandableListView.IOnGroupClickListener
    {
        /// <summary>
        /// Each fragment instance gets its own value when it is constructed.
        /// </summary>
        public Guid ID = Guid.NewGuid();

        private LinearLayout _layout;
        private MvxExpandableListView _accountExpandable;
        private MvxExpandableListView _expandableLayout;
        private DrawerExpandableListAdapter _drawerAdapter;
        private LinearLayout _mvxExpandableMenuLayout;
        /// <summary>
        /// Its Tag is the open flag for the account detail: non-null means open, null means closed.
        /// </summary>
        protected ImageView ImgDrawerArrow { get; private set; }

        private NavigationView _navigationView;
        private ImageView _imgEye;
        private AppCompatImageView _drawerBackgroundImage;
        private FrameLayout _drawerHeaderFrame;

        protected override int FragmentLayoutId => Resource.Layout.fragment_userinfo;
        /// <summary>
        /// Keeps the weak property-changed subscription alive for as long as the fragment holds it.
        /// </summary>
        private MvvmCross.WeakSubscription.MvxNotifyPropertyChangedEventSubscription token;
        IMvxInteraction _closeDrawer;
        public IMvxInteraction CloseDrawer
        {
            get => _closeDrawer;
            // The handler is detached from the previous interaction before the new one is
            // attached. Without that, one request would close the drawer more than once, and the
            // old interaction would keep calling into this fragment.
            set
            {
                if (_closeDrawer != null)
                    _closeDrawer.Requested -= OnCloseDrawerRequested;
                _closeDrawer = value;
                _closeDrawer.Requested += OnCloseDrawerRequested;
            }
        }

        void OnCloseDrawerRequested(object sender, EventArgs e)
        {
            (Activity as IDrawerActivity)?.CloseDrawers();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            // The inflated root is the NavigationView itself, so it receives both the touch
            // listener and the item-selected listener.
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            view.SetOnTouchListener(this);
            _navigationView = (NavigationView)view;
            _navigationView.SetNavigationItemSelectedListener(this);
            _drawerHeaderFrame = view.FindViewById<FrameLayout>(Resource.Id.drawer_header_frame);


            var layoutTransition = new LayoutTransition();


            _drawerHeaderFrame.LayoutTransition = layoutTransition;
            _accountExpandable = view.FindViewById<MvxExpandableListView>(Resource.Id.expandableAccountLayout);
            _accountExpandable.GroupExpand += Account_GroupExpand;
            _accountExpandable.GroupCollapse += Account_GroupCollapse;


            _expandableLayout = view.FindViewById<MvxExpandableListView>(Resource.Id.mvxexpandableView);

            // The custom adapter takes over the group and item templates declared on the XML list,
            // so rows keep their layouts while the adapter handles checking and expand or
            // collapse.
            _drawerAdapter = new DrawerExpandableListAdapter(_expandableLayout.Context,
                BindingContext as IMvxAndroidBindingContext);
            _drawerAdapter.GroupTemplateId = _expandableLayout.GroupTemplateId;
            _drawerAdapter.ItemTemplateId = _expandableLayout.ItemTemplateId;
            _expandableLayout.SetAdapter(_drawerAdapter);
            _mvxExpandableMenuLayout = view.FindViewById<LinearLayout>(Resource.Id.mvxExpandableMenuLayout);
            _expandableLayout.GroupExpand += Drawer_GroupExpand;
            _expandableLayout.GroupCollapse += Drawer_GroupCollapse;
            _expandableLayout.ChildClick += Drawer_ItemClick;
            _expandableLayout.SetOnGroupClickListener(this);
            
            ImgDrawerArrow = view.FindViewById<ImageView>(Resource.Id.img_drawer_arrow);
            ImgDrawerArrow.Click += ImgDrawerArrow_Click;
            _imgEye = view.FindViewById<ImageView>(Resource.Id.img_eye);
            _imgEye.Click += ToggleAccountVisibility;


            // Subscribes before AccountDetailOpened is assigned below, so that assignment can
            // reach ViewModelPropertyChanged.
            token = ViewModel.WeakSubscribe(ViewModelPropertyChanged);
            // EnableTransitionType and the Changing type need API 16. Both containers get 1000 ms
            // transitions that also animate their parent hierarchy, so resizing the header or menu
            // moves the surrounding views smoothly.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
            {
                (view.FindViewById(Resource.Id.drawer_header_frame) as ViewGroup)
                    .LayoutTransition.EnableTransitionType(LayoutTransitionType.Changing);
                (view.FindViewById(Resource.Id.mvxExpandableMenuLayout) as ViewGroup).LayoutTransition
                    .EnableTransitionType(LayoutTransitionType.Changing);
                (view.FindViewById(Resource.Id.drawer_header_frame) as ViewGroup).LayoutTransition
                    .SetAnimateParentHierarchy(true);
                (view.FindViewById(Resource.Id.drawer_header_frame) as ViewGroup)
                    .LayoutTransition.SetDuration(1000);
                (view.FindViewById(Resource.Id.mvxExpandableMenuLayout) as ViewGroup).LayoutTransition
                    .SetAnimateParentHierarchy(true);
                (view.FindViewById(Resource.Id.mvxExpandableMenuLayout) as ViewGroup).LayoutTransition
                    .SetDuration(1000);
            }

            var set = this.CreateBindingSet<UserFragment, UserViewModel>();
            set.Bind(this).For(x => x.CloseDrawer).To(viewModel => viewModel.CloseDrawer).OneWay();
            set.Bind(_expandableLayout).For(v => v.ItemsSource).To(vm => vm.Menu);
            // None of the bindings above take effect until Apply is called.
            set.Apply();

            var orientation = Resources.Configuration.Orientation;

            // Portrait opens the account detail and landscape closes it. Any other orientation
            // value leaves the view model's current state alone.
            if (orientation == Android.Content.Res.Orientation.Portrait)
            {
                ViewModel.AccountDetailOpened = true;

            }
            else if (orientation == Android.Content.Res.Orientation.Landscape)
            {
                ViewModel.AccountDetailOpened = false;
            }


            _drawerBackgroundImage = view.FindViewById<AppCompatImageView>(Resource.Id.drawer_background_image);
            view.LayoutChange += ViewOnLayoutChange;
            return view;
        }

        void ViewOnLayoutChange(object sender, View.LayoutChangeEventArgs e)
        {
            //this event can be called multiple times, assure about to double set background height
            // The background height always follows the measured height of its parent LinearLayout.
            var headerHeight = (_drawerBackgroundImage.Parent as LinearLayout).Height;
            // For example, if the parent is 180 px and the parameter is 0, the height becomes 180
            // and a relayout is requested. The next callback finds the values equal and does
            // nothing, which stops a layout loop.
            if (_drawerBackgroundImage.LayoutParameters.Height != headerHeight)
            {
                _drawerBackgroundImage.LayoutParameters.Height = headerHeight;
                _drawerBackgroundImage.RequestLayout();
            }
        }
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Runs after OnCreateView, so the arrow icon and Tag reflect whatever
            // AccountDetailOpened ended up as.
            SyncAccountDetailState();
        }
        void SyncAccountDetailState()
        {
            // Open shows list_arrow with a non-null Tag, and closed shows list_arrow_open with a
            // null Tag. ImgDrawerArrow_Click uses the same pairing.
            if (ViewModel.AccountDetailOpened)
            {
                ImgDrawerArrow.Tag = true;
                ImgDrawerArrow.SetImageResource(Resource.Drawable.list_arrow);
            }
            else
            {
                ImgDrawerArrow.Tag = null;
                ImgDrawerArrow.SetImageResource(Resource.Drawable.list_arrow_open);
            }
        }
        void Drawer_ItemClick(object sender, ExpandableListView.ChildClickEventArgs e)

        {
            var expListView = (ExpandableListView)sender;
            // The adapter marks the tapped child as checked before the drawer closes.
            _drawerAdapter.CheckItem(expListView, e.GroupPosition, e.ChildPosition);
            (Activity as IDrawerActivity)?.CloseDrawers();
        }

        private void Drawer_GroupExpand(object sender, ExpandableListView.GroupExpandEventArgs e)
        {
            // Copies the list's expansion into the menu item view model, then lets the adapter
            // react to the expanded group.
            var menuItem = ((MvxExpandableListAdapter)((MvxExpandableListView)sender).ExpandableListAdapter).GetRawGroup(e.GroupPosition) as MenuItemViewModel;
            menuItem.Expanded = true;
            _drawerAdapter.OnGroupExpand((ExpandableListView)sender, e.GroupPosition);
        }

        private void Drawer_GroupCollapse(object sender, ExpandableListView.GroupCollapseEventArgs e)
        {

            var menuItem = ((MvxExpandableListAdapter)((MvxExpandableListView)sender).ExpandableListAdapter).GetRawGroup(e.GroupPosition) as MenuItemViewModel;
            menuItem.Expanded = false;
            _drawerAdapter.OnGroupCollapse((ExpandableListView)sender, e.GroupPosition);
        }

        private void Account_GroupExpand(object sender, ExpandableListView.GroupExpandEventArgs e)
        {
            // Keeps the account view model's Expanded flag in step with the account list, without
            // any adapter step.
            var menuItem = ((MvxExpandableListAdapter)((MvxExpandableListView)sender).ExpandableListAdapter).GetRawGroup(e.GroupPosition) as AccountViewModel;
            menuItem.Expanded = true;
        }

        private void Account_GroupCollapse(object sender, ExpandableListView.GroupCollapseEventArgs e)
        {
            var menuItem = ((MvxExpandableListAdapter)((MvxExpandableListView)sender).ExpandableListAdapter).GetRawGroup(e.GroupPosition) as AccountViewModel;
            menuItem.Expanded = false;
        }
        void Drawer_GroupClick(object sender, ExpandableListView.GroupClickEventArgs e)
        {
            var expListView = (ExpandableListView)sender;
            // SetItemChecked works on flat positions, so the group index is packed and then
            // converted. Group 2 is flat index 2 only when no group above it is expanded.
            var packedPosition = ExpandableListView.GetPackedPositionForGroup(e.GroupPosition);
            var index = expListView.GetFlatListPosition(packedPosition);
            expListView.SetItemChecked(index, true);
        }

        public bool OnGroupClick(ExpandableListView parent, View clickedView, int groupPosition, long id)
        {
            // Returning false lets ExpandableListView run its default expand or collapse for the
            // group.
            return false;
        }

        public bool OnNavigationItemSelected(IMenuItem menuItem)
        {
            switch (menuItem.ItemId)
            {

                case Resource.Id.navigation_home:
                    // Only the home and del_sol items start commands. Any other item id still
                    // closes the drawer.
                    ViewModel.ShowHomeCommand.Execute();
                    break;
                case Resource.Id.navigation_del_sol:
                    ViewModel.ShowSettingsCommand.Execute();
                    break;
            }

            (Activity as IDrawerActivity)?.CloseDrawers();


            // Returning true tells NavigationView to show the item as selected.
            return true;
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "IsPlayerInfoVisible":

                    break;
              
                case "IsBonusVisible":
                    SyncBonusVisibility();
                    break;
                // Gone also removes the navigation view from layout, rather than only making it
                // transparent.
                case nameof(ViewModel.IsFragmentVisible):
                    if (ViewModel.IsFragmentVisible)
                        _navigationView.Visibility = ViewStates.Visible;
                    else
                        _navigationView.Visibility = ViewStates.Gone;
                    break;
                case nameof(ViewModel.AccountDetailOpened):
                    // Keeps the arrow in step when the view model changes the state itself, not
                    // only after a tap.
                    SyncAccountDetailState();
                    break;

            }
        }

        void SyncBonusVisibility()
        {
            // Walks every group of the account list to find whether any of them is expanded.
            if (_accountExpandable != null)
            {
                bool anyExpanded = false;
                for (int i = 0; i < _accountExpandable.Adapter.Count; i++)
                {
                    anyExpanded = anyExpanded || _accountExpandable.IsGroupExpanded(i);
                }


            }
        }



        void ImgDrawerArrow_Click(object sender, EventArgs e)
        {
            // A non-null Tag means the detail is open, so this tap closes it.
            if (ImgDrawerArrow.Tag != null)
            {
                ViewModel.AccountDetailOpened = false;
                ImgDrawerArrow.SetImageResource(Resource.Drawable.list_arrow_open);
                // Setting the background height to 0 and requesting a layout on its parent shrinks
                // the header while the LayoutTransition animates the change.
                _drawerBackgroundImage.LayoutParameters.Height = 0;
                _drawerBackgroundImage.Parent.RequestLayout();

                View.Invalidate();
                ImgDrawerArrow.Tag = null;
            }
            else
            {
                ViewModel.AccountDetailOpened = true;
                ImgDrawerArrow.SetImageResource(Resource.Drawable.list_arrow);
                View.Invalidate();
                // The Tag is set last, so the next tap takes the closing branch.
                ImgDrawerArrow.Tag = true;
            }
        }

        void ToggleAccountVisibility(object sender, EventArgs e)
        {
            var img = (ImageView)sender;
            ViewModel.ToggleAccountVisibility();
            // The icon follows AppSession.IsAccountVisible as read right after the view model
            // toggles it, not a value kept in this fragment.
            if (AppSession.IsAccountVisible)
                img.SetImageResource(Resource.Drawable.eye);
            else
                img.SetImageResource(Resource.Drawable.no_eye);
        }




        void SetDrawerHeaderHeight(int height, int background)
        {
            // The target is given in dp and converted to pixels, so the animator runs in the same
            // units as _layout.Height.
            var newSize = DpToPx(height);

            var animator = ValueAnimator.OfInt(_layout.Height, newSize);
            animator.SetDuration(500);
            // On each frame, the menu's top margin and _layout's height get the same value, so the
            // menu stays directly below the header as it resizes.
            animator.Update += (object sender, ValueAnimator.AnimatorUpdateEventArgs e) =>
            {
                int value = (int)animator.AnimatedValue;
                //height animation
                var layParams = ((FrameLayout.LayoutParams)_mvxExpandableMenuLayout.LayoutParameters);
                layParams.SetMargins(0, value, 0, 0);
                _mvxExpandableMenuLayout.LayoutParameters = layParams;

                var lp = (LinearLayout.LayoutParams)_layout.LayoutParameters;
                lp.Height = value;
                _layout.LayoutParameters = lp;
            };
            animator.Start();
            // The background resource is swapped only once the 500 ms animation ends, then the
            // navigation view is redrawn.
            animator.AnimationEnd += (object e, EventArgs o) => {
                _layout.SetBackgroundResource(background);
                _navigationView .Invalidate();
            };
        }



        int DpToPx(int dp)
        {
            DisplayMetrics displayMetrics = new DisplayMetrics();
            Activity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
            float density = displayMetrics.Density;
            // The dp value is scaled by the display density. For example, 48 dp at density 2.625
            // gives 126 px, and halves round to even, so 262.5 becomes 262.
            return (int)Math.Round(dp * density);
        }

        public bool OnTouch(View v, MotionEvent evnt)
        {
            // The release of the touch (Up) outside the panel hides it.
            if (evnt.ActionMasked == MotionEventActions.Up && ViewModel.IsFragmentVisible)
            {
                // GetHitRect fills the rectangle with the navigation view's bounds in its parent's
                // coordinates.
                Rect rect = new Rect(0, 0, 0, 0);

                _navigationView.GetHitRect(rect);

                // The event position is truncated to whole pixels before the test. A release
                // outside hides the panel and consumes the event.
                if (!rect.Contains((int)evnt.GetX(), (int)evnt.GetY()))
                {
                    Log.Debug("ontouch", "pressed outside the listFragment");
                    ViewModel.IsFragmentVisible = false;
                    return true;
                }
            }

            // Every other event is left unconsumed, so the normal handling of the view still runs.
            return false;
        }
    }
}
