/*
 * Drives the drawer's content: an expandable menu list bound to MenuViewModel.Menu, a
 * NavigationView, an account-visibility toggle and four social footer icons. OnCreateView wires
 * these views and their handlers, subscribes weakly to view-model changes, then applies the
 * bindings. Menu actions close the drawer through the hosting IDrawerActivity. Footer icons are
 * matched to FooterMenu entries by case-insensitive Icon keys; the same keys decide each icon's
 * visibility and which entry is navigated to. Group expand and collapse events are mirrored into
 * each MenuItemViewModel's Expanded flag before the custom adapter is told.
 */
using System;
using System.Linq;
using Android.Animation;
using Android.App;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Google.Android.Material.Navigation;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using Zaldevo.Core.Service;
using Zaldevo.Core.ViewModels.Main;
using Zaldevo.Core.ViewModels.Menu;
using Zaldevo.Droid.Views.Helpers;
using Android.Views.Animations;
using MvvmCross.Platforms.Android.Views;
using Android.Graphics;


namespace Zaldevo.Droid.Views.Menu
{

    /// <summary>
    /// Shown inside content_frame of the MainContainerViewModel host, with the back-stack flag set
    /// to false.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainContainerViewModel), Resource.Id.content_frame, false)]
    public class MenuFragmentV2 : BaseFragment<MenuViewModel>,
        NavigationView.IOnNavigationItemSelectedListener,
        ExpandableListView.IOnGroupClickListener
    {
        public Guid ID = Guid.NewGuid();

        LinearLayout _drawerInHeader;
        LinearLayout _layout;
        MvxExpandableListView _expandableLayout;
        DrawerExpandableListAdapter _draweradapter;
        LinearLayout _mvxExpandableMenuLayout;
        ImageView _imgYoutube;
        ImageView _imgTwitter;
        ImageView _imgInsta;
        ImageView _imgFacebook;
        protected ImageView ImgDrawerArrow { get; private set; }

        NavigationView _navigationView;

        ImageView _imgEye;

        /// <summary>
        /// Holds the weak subscription made in OnCreateView. MvvmCross weak subscriptions stop
        /// delivering once their token is collected, so this field keeps ViewModelPropertyChanged
        /// alive.
        /// </summary>
        MvxNotifyPropertyChangedEventSubscription token;

        protected override int FragmentLayoutId => Resource.Layout.fragment_menu;

        IMvxInteraction _closeDrawer;
        public IMvxInteraction CloseDrawer
        {
            get => _closeDrawer;
            // Detaches from the previous interaction before attaching to the new one, so a rebind
            // leaves a single handler. The new value must be non-null, since Requested is
            // subscribed without a check.
            set
            {
                if (_closeDrawer != null)
                {
                    _closeDrawer.Requested -= OnCloseDrawerRequested;
                }
                _closeDrawer = value;
                _closeDrawer.Requested += OnCloseDrawerRequested;
            }
        }

        /// <summary>
        /// Does nothing when the host activity is not an IDrawerActivity.
        /// </summary>
        void OnCloseDrawerRequested(object sender, EventArgs e)
        {
            (Activity as IDrawerActivity)?.DrawerLayout.CloseDrawers();
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Every FindViewById below assumes the view returned here contains these ids. A
            // missing id would throw on first use.
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            _navigationView = view.FindViewById<NavigationView>(Resource.Id.nav_view);
            _navigationView.SetNavigationItemSelectedListener(this);
          
            var frameLayout = view.FindViewById<FrameLayout>(Resource.Id.relative);
            // A fresh LayoutTransition animates children appearing and disappearing in the frame.
            // Its Changing type is off by default and is enabled further down.
            LayoutTransition layoutTransition = new LayoutTransition();
            frameLayout.LayoutTransition = layoutTransition;            
         
            _expandableLayout = view.FindViewById<MvxExpandableListView>(Resource.Id.mvxExpandableList);
                      
            // The adapter shares the fragment's binding context. Its template ids are copied from
            // the list view, so it inflates the group and child templates declared on that view.
            _draweradapter = new DrawerExpandableListAdapter(_expandableLayout.Context, this.BindingContext as MvvmCross.Platforms.Android.Binding.BindingContext.IMvxAndroidBindingContext);
            _draweradapter.GroupTemplateId = _expandableLayout.GroupTemplateId;
            _draweradapter.ItemTemplateId = _expandableLayout.ItemTemplateId;
            _expandableLayout.SetAdapter(_draweradapter);            

            _mvxExpandableMenuLayout = view.FindViewById<LinearLayout>(Resource.Id.mvxExpandableMenuLayout);
          
            _expandableLayout.GroupExpand += Drawer_GroupExpand;
            _expandableLayout.GroupCollapse += Drawer_GroupCollapse;
            _expandableLayout.ChildClick += Drawer_ItemClick;
            // Registering this fragment as group-click listener lets OnGroupClick decide whether
            // the default expand and collapse happens.
            _expandableLayout.SetOnGroupClickListener(this);

            _imgEye = view.FindViewById<ImageView>(Resource.Id.imgEye);
            _imgEye.Click += ToggleAccountVisibility;
            // The view model must already exist here, because it is dereferenced to subscribe.
            token = ViewModel.WeakSubscribe(ViewModelPropertyChanged);

            _imgYoutube = view.FindViewById<ImageView>(Resource.Id.imgYoutube);
            _imgYoutube.Click += Footer_Click;

            _imgTwitter = view.FindViewById<ImageView>(Resource.Id.imgTwitter);
            _imgTwitter.Click += Footer_Click;

            _imgInsta = view.FindViewById<ImageView>(Resource.Id.imgInsta);
            _imgInsta.Click += Footer_Click;

            _imgFacebook = view.FindViewById<ImageView>(Resource.Id.imgFacebook);
            _imgFacebook.Click += Footer_Click;




            // Called only after all four footer images are found, because it sets their
            // visibility. When FooterMenu is not loaded yet it returns early, and later changes
            // arrive through ViewModelPropertyChanged.
            RefreshFooterMenu();


            // LayoutTransitionType.Changing and SetAnimateParentHierarchy are only available from
            // API 16 (JellyBean).
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.JellyBean)
            {
                // Changing animates size and position changes of existing children, such as a menu
                // group growing on expansion. SetAnimateParentHierarchy extends the animation to
                // ancestors, and each transition runs for 1000 ms.
                view.FindViewById<ViewGroup>(Resource.Id.relative).LayoutTransition.EnableTransitionType(LayoutTransitionType.Changing);
                view.FindViewById<ViewGroup>(Resource.Id.mvxExpandableMenuLayout).LayoutTransition.EnableTransitionType(LayoutTransitionType.Changing);

                view.FindViewById<ViewGroup>(Resource.Id.relative).LayoutTransition.SetAnimateParentHierarchy(true);
                view.FindViewById<ViewGroup>(Resource.Id.relative).LayoutTransition.SetDuration(1000);

                view.FindViewById<ViewGroup>(Resource.Id.mvxExpandableMenuLayout).LayoutTransition.SetAnimateParentHierarchy(true);
                view.FindViewById<ViewGroup>(Resource.Id.mvxExpandableMenuLayout).LayoutTransition.SetDuration(1000);

            }

            var set = this.CreateBindingSet<MenuFragmentV2, MenuViewModel>();
            // OneWay pushes the view model's interaction object into the CloseDrawer setter, which
            // subscribes to it.
            set.Bind(this).For(x => x.CloseDrawer).To(viewModel => viewModel.CloseDrawer).OneWay();
            set.Bind(_expandableLayout).For(v => v.ItemsSource).To(vm => vm.Menu);
            set.Apply();

            var txtMenu = view.FindViewById<TextView>(Resource.Id.txtMenu);
            // A TextView set to marquee ellipsizing only scrolls while it is selected.
            txtMenu.Selected = true;

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }

        /// <summary>
        /// Closes the drawer first, then maps the tapped image to its FooterMenu key. Only the
        /// first entry with that Icon is used, and nothing happens when none matches.
        /// </summary>
        void Footer_Click(object sender, EventArgs e)
        {
            (Activity as IDrawerActivity)?.DrawerLayout.CloseDrawers();

            // The sender is always one of the four images this handler was attached to in
            // OnCreateView.
            var  i = sender as ImageView;

            if (i.Id == Resource.Id.imgFacebook)
            {
                var footerMenu = ViewModel.FooterMenu.FirstOrDefault(x => "Menu_Facebook_Icon".Equals(x.Icon, StringComparison.OrdinalIgnoreCase));

                if (footerMenu != null)
                {
                    ViewModel.NavigateToMenu(footerMenu);
                }
            }
            else if (i.Id == Resource.Id.imgYoutube)
            {
                var footerMenu = ViewModel.FooterMenu.FirstOrDefault(x => "Menu_YouTube_Icon".Equals(x.Icon, StringComparison.OrdinalIgnoreCase));

                if (footerMenu != null)
                {
                    ViewModel.NavigateToMenu(footerMenu);
                }
            }
            else if (i.Id == Resource.Id.imgInsta)
            {
                var footerMenu = ViewModel.FooterMenu.FirstOrDefault(x => "Menu_Instagram_Icon".Equals(x.Icon, StringComparison.OrdinalIgnoreCase));

                if (footerMenu != null)
                {
                    ViewModel.NavigateToMenu(footerMenu);
                }
            }
            else if (i.Id == Resource.Id.imgTwitter)
            {
                var footerMenu = ViewModel.FooterMenu.FirstOrDefault(x => "Menu_Twitter_Icon".Equals(x.Icon, StringComparison.OrdinalIgnoreCase));

                if (footerMenu != null)
                {
                    ViewModel.NavigateToMenu(footerMenu);
                }
            }          
        }

        /// <summary>
        /// Lets the adapter record the checked child at its group and child position, then closes
        /// the drawer.
        /// </summary>
        void Drawer_ItemClick(object sender, ExpandableListView.ChildClickEventArgs e)
        {
            var expandableListView = (ExpandableListView)sender;
            _draweradapter.CheckItem(expandableListView, e.GroupPosition, e.ChildPosition);

            (Activity as IDrawerActivity)?.DrawerLayout.CloseDrawers();
        }

        void Drawer_GroupExpand(object sender, ExpandableListView.GroupExpandEventArgs e)
        {
            // The view model's Expanded flag is set before the adapter reacts, so both agree on
            // which groups are open.
            var expandableListView = (MvxExpandableListView)sender;
          
            ((MenuItemViewModel)(expandableListView.ExpandableListAdapter as MvxExpandableListAdapter).GetRawGroup(e.GroupPosition)).Expanded = true;
            _draweradapter.OnGroupExpand(expandableListView, e.GroupPosition);
        }

        void Drawer_GroupCollapse(object sender, ExpandableListView.GroupCollapseEventArgs e)
        {
            // Mirrors Drawer_GroupExpand: clears Expanded on the raw group, then notifies the
            // adapter.
            var expandableListView = (MvxExpandableListView)sender;
            
            ((MenuItemViewModel)(expandableListView.ExpandableListAdapter as MvxExpandableListAdapter).GetRawGroup(e.GroupPosition)).Expanded = false;
            _draweradapter.OnGroupCollapse(expandableListView, e.GroupPosition);
        }

        /// <summary>
        /// Returning false leaves the click unhandled, so the list performs its default expand or
        /// collapse, which raises GroupExpand or GroupCollapse.
        /// </summary>
        public bool OnGroupClick(ExpandableListView parent, View clickedView, int groupPosition, long id)
        {
            return false;
        }

        /// <summary>
        /// Only the homepage and settings items run a command; any other item just closes the
        /// drawer. Returning true marks the tapped item as selected.
        /// </summary>
        public bool OnNavigationItemSelected(IMenuItem menuItem)
        {
            switch (menuItem.ItemId)
            {

                case Resource.Id.nav_homepage:
                    ViewModel.ShowHomeCommand.Execute();
                    break;

                case Resource.Id.nav_settings:
                    ViewModel.ShowSettingsCommand.Execute();
                    break;
            }

            (Activity as IDrawerActivity)?.DrawerLayout.CloseDrawers();

            return true;
        }

        /// <summary>
        /// Only FooterMenu changes trigger work. IsPlayerInfoVisible is matched but does nothing.
        /// </summary>
        void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(MenuViewModel.IsPlayerInfoVisible):
                    break;
                case nameof(MenuViewModel.FooterMenu):
                    RefreshFooterMenu();
                    break;
                default:
                    break;
            }
        }



        /// <summary>
        /// Each footer icon is Visible exactly when FooterMenu contains an entry with its key. Gone
        /// removes the icon from layout, so the remaining icons close the gap. An empty list hides
        /// all four.
        /// </summary>
        void RefreshFooterMenu()
        {
            if (ViewModel?.FooterMenu == null)
            {
                return;
            }

            if (!ViewModel.FooterMenu.Any(x => "Menu_YouTube_Icon".Equals(x.Icon, StringComparison.OrdinalIgnoreCase)))
            {
                _imgYoutube.Visibility = ViewStates.Gone;
            }
            else
            {
                _imgYoutube.Visibility = ViewStates.Visible;
            }

            if (!ViewModel.FooterMenu.Any(x => "Menu_Instagram_Icon".Equals(x.Icon, StringComparison.OrdinalIgnoreCase)))
            {
                _imgInsta.Visibility = ViewStates.Gone;
            }
            else
            {
                _imgInsta.Visibility = ViewStates.Visible;
            }

            if (!ViewModel.FooterMenu.Any(x => "Menu_Facebook_Icon".Equals(x.Icon, StringComparison.OrdinalIgnoreCase)))
            {
                _imgFacebook.Visibility = ViewStates.Gone;
            }
            else
            {
                _imgFacebook.Visibility = ViewStates.Visible;
            }

            if (!ViewModel.FooterMenu.Any(x => "Menu_Twitter_Icon".Equals(x.Icon, StringComparison.OrdinalIgnoreCase)))
            {
                _imgTwitter.Visibility = ViewStates.Gone;
            }
            else
            {
                _imgTwitter.Visibility = ViewStates.Visible;
            }

        }

        /// <summary>
        /// The view model is toggled first, then AppSession.IsAccountVisible is read, so the icon
        /// reflects the new state. While the account is visible, the icon shows the "visibility
        /// off" image as the action to hide it.
        /// </summary>
        void ToggleAccountVisibility(object sender, EventArgs e)
        {
            var img = (ImageView)sender;

            ViewModel.ToggleAccountVisibility();

            if (AppSession.IsAccountVisible)
            {
                img.SetImageResource(Resource.Drawable.ic_visibility_off_info_account_primary_24dp);
            }
            else
            {
                img.SetImageResource(Resource.Drawable.ic_visibility_info_account_primary_24dp);
            }            
        }

        /// <summary>
        /// Animates the header to the given height in dp over 500 ms, then sets the background
        /// drawable. For example, 120 dp at density 2.0 animates to 240 px.
        /// </summary>
        void SetDrawerHeaderHeight(int height, int background)
        {
            var newHeight = DpToPx(height);

            var animator = ValueAnimator.OfInt(_layout.Height, newHeight);
            animator.SetDuration(500);

            // On each frame, the menu's top margin and the header height get the same value, so
            // the menu stays directly below the header. The casts require the menu's parent to be
            // a FrameLayout and the header's parent a LinearLayout.
            animator.Update += (object sender, ValueAnimator.AnimatorUpdateEventArgs e) =>
            {
                var val = (int)animator.AnimatedValue;

                FrameLayout.LayoutParams layParams = (FrameLayout.LayoutParams)_mvxExpandableMenuLayout.LayoutParameters;
                layParams.SetMargins(0, val, 0, 0);
                _mvxExpandableMenuLayout.LayoutParameters = layParams;

                LinearLayout.LayoutParams drawerInHeaderLayoutParams = (LinearLayout.LayoutParams)_layout.LayoutParameters;
                drawerInHeaderLayoutParams.Height = val;
                _layout.LayoutParameters = drawerInHeaderLayoutParams;
            };

            animator.Start();
            // Once the animation ends, the background swap and NavigationView invalidation happen
            // after the final height is set.
            animator.AnimationEnd += (object e, EventArgs o) =>
            {
                _layout.SetBackgroundResource(background);
                _navigationView.Invalidate();
            };
        }

        /// <summary>
        /// Converts density-independent pixels to physical pixels using the display density of the
        /// current activity.
        /// </summary>
        private int DpToPx(int dp)
        {
            var displayMetrics = new DisplayMetrics();
            Activity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
            float density = displayMetrics.Density;

            // Rounds to the nearest pixel. For example, 48 dp at density 2.625 gives 126 px.
            return (int)Math.Round(dp * density);
        }

    }
}
