/*
 * Runs the main screen around its view model. OnCreate finds the views, wires both drawer toggles,
 * subscribes to messenger messages and view-model interactions, restores saved state, builds the
 * header buttons and, on a fresh start only, loads the menu, user panel and home page. Messages
 * and interactions can arrive on any thread, so each handler moves to the main thread before it
 * touches views. The header buttons are rebuilt whole whenever a related property or message
 * changes. The update path runs from NewVersionMessage, through a download into FilesDir, to the
 * system installer; OnDestroy undoes every subscription made in OnCreate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using AndroidX.DrawerLayout.Widget;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Zaldevo.Core;
using Zaldevo.Core.Service;
using Zaldevo.Core.ViewModels.Main;
using Zaldevo.Core.ViewModels.Menu;
using Zaldevo.Droid.Assets.Text;
using Zaldevo.Droid.Control;
using Zaldevo.Droid.Views.Helpers;
using MenuItemViewModel = Zaldevo.Core.ViewModels.Menu.MenuItemViewModel;

namespace Zaldevo.Droid.Views.Main
{
    /// <summary>
    /// Hosts MainContainerViewModel: the page (MainFragment), the menu in the left drawer
    /// (content_frame), the user panel in the right drawer (navigation_frame) and a toolbar with
    /// the header buttons. It also shows the view model's alerts, the busy indicator and the
    /// update flow.
    /// </summary>
    [Activity(
    Theme = "@style/TiposskTheme",
    WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize,
    ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainContainerActivity : BaseActivity<MainContainerViewModel>, IDrawerActivity
    {
        /// <summary>
        /// OnActivityResult passes a result to UploadMessage only when it carries this request
        /// code.
        /// </summary>
        public const int REQUEST_SELECT_FILE = 100;

        /// <summary>
        /// Bundle key under which OnSaveInstanceState stores the view-model state as JSON and
        /// RestoreState reads it back.
        /// </summary>
        private const string StateKey = "MainContainerViewModel";

        /// <summary>
        /// Icon of the header entry that is the player's button.
        /// </summary>
        private const string PlayerIcon = "header_player_icon";

        private LinearLayout _headerButtons;
        private ProgressBar _busyIndicator;
        private ActionBarDrawerToggle _menuToggle;
        private EndDrawerToggle _userPanelToggle;
        private IMvxMessenger _messenger;
        /// <summary>
        /// A messenger subscription lasts only while its token is referenced, so the tokens are
        /// kept here until OnDestroy disposes them.
        /// </summary>
        private readonly List<MvxSubscriptionToken> _tokens = new List<MvxSubscriptionToken>();
        private MvxNotifyPropertyChangedEventSubscription _propertyToken;
        /// <summary>
        /// Last keyboard state that was published, so only changes are sent.
        /// </summary>
        private bool _keyboardShown;
        /// <summary>
        /// The subscribe question shown most recently, kept so a second one is not stacked on it.
        /// </summary>
        private Alert _subscribeAlert;

        /// <summary>
        /// The web page's file chooser callback while a picker is open.
        /// </summary>
        public IValueCallback UploadMessage { get; set; }

        public DrawerLayout DrawerLayout { get; private set; }

        protected override int ActivityLayoutId => Resource.Layout.MainContainer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Set before base.OnCreate, which provides the Toolbar used by the toggles below.
            this.ToolbarId = Resource.Id.custom_toolbar;
            base.OnCreate(savedInstanceState);

            DrawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            _headerButtons = FindViewById<LinearLayout>(Resource.Id.header_buttons);
            _busyIndicator = FindViewById<ProgressBar>(Resource.Id.busy_indicator);

            // The menu's start-drawer toggle and the user panel's end-drawer toggle share one
            // layout; each is also added as a listener so its icon follows its drawer.
            _menuToggle = new ActionBarDrawerToggle(this, DrawerLayout, Toolbar, Resource.String.open_menu, Resource.String.close_menu);
            DrawerLayout.AddDrawerListener(_menuToggle);
            _userPanelToggle = new EndDrawerToggle(this, DrawerLayout, Toolbar, Resource.String.open_drawer, Resource.String.close_drawer);
            DrawerLayout.AddDrawerListener(_userPanelToggle);
            DrawerLayout.DrawerOpened += OnDrawerOpened;
            DrawerLayout.DrawerClosed += OnDrawerClosed;
            // Layout changes of the root are how the soft keyboard is detected; see
            // OnRootLayoutChange.
            DrawerLayout.LayoutChange += OnRootLayoutChange;

            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _tokens.Add(_messenger.Subscribe<BackgroundActivityMessage>(OnBackgroundActivity));
            _tokens.Add(_messenger.Subscribe<ErrorMessage>(m => ShowError(m.Message)));
            _tokens.Add(_messenger.Subscribe<NewVersionMessage>(OnNewVersion));
            _tokens.Add(_messenger.Subscribe<VersionDownloadedMessage>(OnVersionDownloaded));
            _tokens.Add(_messenger.Subscribe<ToggleAccountVisibilityMessage>(m => RefreshHeaderButtons()));

            ViewModel.ErrorInteract.Requested += OnErrorInteract;
            ViewModel.SignOutDialogInteract.Requested += OnSignOutDialog;
            ViewModel.SubscribeInteract.Requested += OnSubscribe;
            ViewModel.RightDrawerInteract.Requested += OnRightDrawer;
            ViewModel.RefreshMenuButtons.Requested += OnRefreshMenuButtons;
            // The weak subscription does not let the view model keep this activity alive; the
            // token is disposed in OnDestroy.
            _propertyToken = ViewModel.WeakSubscribe(OnViewModelPropertyChanged);

            // State is restored before the buttons are built so they show the restored values;
            // SyncState then sets the toggle icons to match each drawer's current state.
            RestoreState(savedInstanceState);
            BuildHeaderButtons();
            _menuToggle.SyncState();
            _userPanelToggle.SyncState();

            // After a recreation the fragments come back with saved state, so content is loaded
            // only on a fresh start; the task is not awaited.
            if (savedInstanceState == null)
                ShowContentAsync();
        }

        /// <summary>
        /// Menu, user panel and home page, one after the other.
        /// </summary>
        private async Task ShowContentAsync()
        {
            // Each step is awaited in turn, so the home page comes after both drawers have their
            // content; null is passed as the page argument.
            await ViewModel.ShowMenuCommand.ExecuteAsync();
            await ViewModel.ShowUserPanel.ExecuteAsync();
            await ViewModel.GoHomeCommand.ExecuteAsync((string)null);
        }

        protected override void OnDestroy()
        {
            // Every handler and subscription from OnCreate is released here, before
            // base.OnDestroy, so nothing reaches this activity afterwards.
            ViewModel.ErrorInteract.Requested -= OnErrorInteract;
            ViewModel.SignOutDialogInteract.Requested -= OnSignOutDialog;
            ViewModel.SubscribeInteract.Requested -= OnSubscribe;
            ViewModel.RightDrawerInteract.Requested -= OnRightDrawer;
            ViewModel.RefreshMenuButtons.Requested -= OnRefreshMenuButtons;
            _propertyToken?.Dispose();
            foreach (var token in _tokens)
                token.Dispose();
            _tokens.Clear();

            DrawerLayout.DrawerOpened -= OnDrawerOpened;
            DrawerLayout.DrawerClosed -= OnDrawerClosed;
            DrawerLayout.LayoutChange -= OnRootLayoutChange;

            base.OnDestroy();
        }

        /// <summary>
        /// Back goes to the previous page; on the first page it leaves instead of emptying the
        /// page frame.
        /// </summary>
        public override void OnBackPressed()
        {
            // With only the home page on the stack (a count of 1), popping would leave an empty
            // frame, so the activity finishes instead.
            if (SupportFragmentManager.BackStackEntryCount > 1)
                base.OnBackPressed();
            else
                Finish();
        }

        #region IDrawerActivity
        public void CloseDrawers()
        {
            DrawerLayout.CloseDrawers();
        }

        public void HideSoftKeyboard()
        {
            var imm = (InputMethodManager)GetSystemService(InputMethodService);
            // Without an input method manager there is nothing to hide.
            imm?.HideSoftInputFromWindow(Window.DecorView.WindowToken, HideSoftInputFlags.None);
        }
        #endregion

        #region State
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // The view model writes string pairs into the bundle, and they are stored together as
            // one JSON object.
            var state = new MvxBundle();
            ViewModel.SaveState(state);
            outState.PutString(StateKey, JsonConvert.SerializeObject(state.Data));
        }

        private void RestoreState(Bundle savedInstanceState)
        {
            var json = savedInstanceState?.GetString(StateKey);
            // On a fresh start or with nothing saved, the view model keeps its initial state.
            if (string.IsNullOrEmpty(json))
                return;

            var state = new MvxBundle();
            // The pairs are copied into a new bundle, reversing OnSaveInstanceState.
            foreach (var pair in JsonConvert.DeserializeObject<Dictionary<string, string>>(json))
                state.Data[pair.Key] = pair.Value;
            ViewModel.ReloadState(state);
        }
        #endregion

        #region Header buttons
        private void OnRefreshMenuButtons(object sender, EventArgs e)
        {
            RefreshHeaderButtons();
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other property leave the header unchanged.
            switch (e.PropertyName)
            {
                case nameof(MainContainerViewModel.HeaderMenu):
                case nameof(MainContainerViewModel.UserButton):
                case nameof(MainContainerViewModel.UserButtonCurrency):
                case nameof(MainContainerViewModel.NotificationCount):
                case nameof(MainContainerViewModel.IsPlayerInfoVisible):
                    RefreshHeaderButtons();
                    break;
            }
        }

        private void RefreshHeaderButtons()
        {
            // Property changes and messages may arrive off the main thread, and views can only be
            // changed on it.
            MainThread.BeginInvokeOnMainThread(BuildHeaderButtons);
        }

        /// <summary>
        /// One button per header entry shown in the current sign-in state. The player's button
        /// shows the balance (hidden while balances are hidden) and the notification count, and
        /// runs UserCommand; the others run HeaderMenuCommand.
        /// </summary>
        private void BuildHeaderButtons()
        {
            // Called from OnCreate and from main-thread posts; if the view or the view model is
            // not there yet, nothing is built.
            if (_headerButtons == null || ViewModel == null)
                return;

            // Cleared first so each rebuild replaces the buttons instead of adding more; a null
            // list leaves the header empty.
            _headerButtons.RemoveAllViews();

            // Filter keeps the entries that belong to the current sign-in state.
            var items = MenuHelper.Filter(ViewModel.HeaderMenu, ViewModel.IsAuthenticated);
            if (items == null)
                return;

            foreach (var item in items)
            {
                var button = new BadgeToolbarButton(this);
                // A null icon is encoded as an empty name.
                button.Icon = ImagePathConverter.EncodeIcon(item.Icon ?? string.Empty);

                // Matched regardless of case; an entry with no icon is never the player's button.
                if (PlayerIcon.Equals(item.Icon, StringComparison.OrdinalIgnoreCase))
                {
                    button.Currency = ViewModel.UserButtonCurrency;
                    button.IsValueHidden = !AppSession.IsAccountVisible;
                    button.Text = item.Title;
                    button.Value = ViewModel.UserButton;
                    button.Count = ViewModel.NotificationCount;
                    // Each lambda captures its own item, because foreach gives a fresh variable on
                    // every pass.
                    button.Click += (s, e) => ViewModel.UserCommand.Execute(item);
                }
                else
                {
                    button.Text = item.Title;
                    button.Click += (s, e) => ViewModel.HeaderMenuCommand.Execute(item);
                }

                _headerButtons.AddView(button);
            }
        }
        #endregion

        #region Drawers
        private void OnRightDrawer(object sender, EventArgs e)
        {
            // End gravity is the right drawer, which holds the user panel.
            MainThread.BeginInvokeOnMainThread(() => DrawerLayout.OpenDrawer(GravityCompat.End));
        }

        private void OnDrawerOpened(object sender, DrawerLayout.DrawerOpenedEventArgs e)
        {
            PublishUserPanelVisibility(e.DrawerView, true);
        }

        private void OnDrawerClosed(object sender, DrawerLayout.DrawerClosedEventArgs e)
        {
            PublishUserPanelVisibility(e.DrawerView, false);
        }

        /// <summary>
        /// Only the right drawer is the user panel.
        /// </summary>
        private void PublishUserPanelVisibility(View drawer, bool visible)
        {
            // The left menu drawer, and a drawer event with no view, publish nothing.
            if (drawer == null || drawer.Id != Resource.Id.navigation_frame)
                return;

            _messenger.Publish(new ChangeUserPanelVisibilityMessage(this) { IsVisible = visible });
        }
        #endregion

        #region Alerts
        private void ShowError(string message)
        {
            // Each message gets a new alert, tagged "error".
            MainThread.BeginInvokeOnMainThread(() =>
                new Alert(Texts.Alert_SystemMsg, message).Show(SupportFragmentManager, "error"));
        }

        private void OnErrorInteract(object sender, MvxValueEventArgs<string> e)
        {
            ShowError(e.Value);
        }

        /// <summary>
        /// OK signs out; Cancel keeps the session.
        /// </summary>
        private void OnSignOutDialog(object sender, MvxValueEventArgs<string> e)
        {
            // Only OK has a command, SignOutCommand; no command is passed for Cancel.
            MainThread.BeginInvokeOnMainThread(() =>
                new Alert(Texts.Alert_SystemMsg, e.Value, Texts.Alert_OK, Texts.Alert_Cancel, ViewModel.SignOutCommand)
                    .Show(SupportFragmentManager, "signout"));
        }

        /// <summary>
        /// Asks to turn notifications on: Settings opens them, Next time stops asking in this
        /// session. A question still open is not asked again.
        /// </summary>
        private void OnSubscribe(object sender, EventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Dismissed tells whether the earlier question has been closed; while it is still
                // showing, a new request is dropped.
                if (_subscribeAlert != null && !_subscribeAlert.VM.Dismissed)
                    return;

                // Next time only sets AppSession.SubscribeLater and opens nothing.
                _subscribeAlert = new Alert(Texts.Alert_SystemMsg, Texts.Msg_NotSettings, Texts.Msg_BtnSettings, Texts.Msg_BtnNextTime,
                    ViewModel.GoToSettingsCommand, new MvxCommand(() => AppSession.SubscribeLater = true));
                _subscribeAlert.Show(SupportFragmentManager, "subscribe");
            });
        }

        private void OnBackgroundActivity(BackgroundActivityMessage message)
        {
            // Gone rather than Invisible, so the indicator takes up no space while idle.
            MainThread.BeginInvokeOnMainThread(() =>
                _busyIndicator.Visibility = message.IsActive ? ViewStates.Visible : ViewStates.Gone);
        }
        #endregion

        #region Device events
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // The activity's ConfigurationChanges keep it alive through rotation, so orientation
            // changes are reported from here instead of through a recreation.
            _messenger.Publish(new OrientationChangedMessage(newConfig.Orientation == Android.Content.Res.Orientation.Landscape, this));
        }

        /// <summary>
        /// The window shrinks when the soft keyboard shows; a loss of more than a quarter of the
        /// root's height counts as the keyboard.
        /// </summary>
        private void OnRootLayoutChange(object sender, View.LayoutChangeEventArgs e)
        {
            var root = DrawerLayout.RootView;
            var visible = new Android.Graphics.Rect();
            root.GetWindowVisibleDisplayFrame(visible);

            // Example: a root height of 2000 and a visible bottom of 1200 give 800, which is above
            // 500, so the keyboard counts as shown with height 800; a bottom of 1900 gives 100, so
            // it counts as hidden.
            var keyboardHeight = root.Height - visible.Bottom;
            var shown = keyboardHeight > root.Height / 4;
            // Layout changes happen often; a message goes out only when the state flips.
            if (shown == _keyboardShown)
                return;

            _keyboardShown = shown;
            // Hide is always sent with a height of 0.
            _messenger.Publish(new SoftKeyboardMessage(shown ? keyboardHeight : 0,
                shown ? SoftKeyboardState.Show : SoftKeyboardState.Hide, this));
        }

        /// <summary>
        /// Hands the file picked for the page's file chooser to the page.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Results for other requests, or results with no page waiting for them, are ignored.
            if (requestCode != REQUEST_SELECT_FILE || UploadMessage == null)
                return;

            // ParseResult turns the result code and intent into the picked URIs, or null when
            // nothing was picked.
            UploadMessage.OnReceiveValue(WebChromeClient.FileChooserParams.ParseResult((int)resultCode, data));
            // Cleared so the same callback is not answered twice.
            UploadMessage = null;
        }
        #endregion

        #region Update
        /// <summary>
        /// Asks whether to download the new version from url.
        /// </summary>
        private void OnNewVersion(NewVersionMessage message)
        {
            // Only Update has a command, which starts the download from the message's URL.
            MainThread.BeginInvokeOnMainThread(() =>
                new Alert(Texts.Alert_SystemMsg, Texts.Msg_NewVersion, Texts.Msg_Update, Texts.Msg_SkipUpdate,
                    new MvxCommand(() => DownloadVersion(message.Url)))
                    .Show(SupportFragmentManager, "newversion"));
        }

        /// <summary>
        /// Downloads under a progress dialog whose Cancel stops the download. A finished download
        /// is announced with VersionDownloadedMessage; a failure shows Error_Download.
        /// </summary>
        private async void DownloadVersion(string url)
        {
            // The dialog's Cancel cancels this source, which stops the reads and writes in
            // DownloadAsync.
            var cancel = new CancellationTokenSource();
            var progress = new DownloadProgress(() => cancel.Cancel());
            progress.Show(SupportFragmentManager, "download");

            try
            {
                // On success the dialog is closed on the main thread and the file path is
                // announced; OnVersionDownloaded in this activity handles that message.
                var file = await DownloadAsync(url, progress, cancel.Token);
                MainThread.BeginInvokeOnMainThread(progress.Dismiss);
                _messenger.Publish(new VersionDownloadedMessage(file, this));
            }
            catch (OperationCanceledException) when (cancel.IsCancellationRequested)
            {
                // Cancel has already closed the dialog.
            }
            catch (Exception)
            {
                // Any other failure, including a cancellation that did not come from the dialog,
                // closes the dialog and shows the error, so no exception leaves this async void
                // method.
                MainThread.BeginInvokeOnMainThread(progress.Dismiss);
                ShowError(Texts.Error_Download);
            }
        }

        private async Task<string> DownloadAsync(string url, DownloadProgress progress, CancellationToken token)
        {
            // The file name is the URL's last path segment, so ".../app/v2.apk" gives "v2.apk"; a
            // URL ending in "/" gives an empty name and falls back to "update.apk".
            var name = Path.GetFileName(new Uri(url).LocalPath);
            if (string.IsNullOrEmpty(name))
                name = "update.apk";
            // File.Create below overwrites any earlier file with this name in the app's files
            // folder.
            var file = Path.Combine(FilesDir.AbsolutePath, name);

            // ResponseHeadersRead returns once the headers arrive, so the body is streamed in
            // chunks rather than buffered whole; a non-success status throws into
            // DownloadVersion's error path.
            using (var client = new HttpClient())
            using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token))
            {
                response.EnsureSuccessStatusCode();
                // An unknown length becomes -1, which skips all progress updates.
                var total = response.Content.Headers.ContentLength ?? -1L;

                using (var input = await response.Content.ReadAsStreamAsync())
                using (var output = File.Create(file))
                {
                    var buffer = new byte[81920];
                    long read = 0;
                    int count;
                    while ((count = await input.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                    {
                        await output.WriteAsync(buffer, 0, count, token);
                        read += count;
                        if (total > 0)
                        {
                            // Example: 40960 of 163840 bytes read gives 25; multiplying before
                            // dividing keeps the integer result from dropping to 0.
                            var percent = (int)(read * 100 / total);
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                // Updates that arrive after the dialog's view is gone are dropped.
                                if (progress.View != null)
                                    progress.Progress = percent;
                            });
                        }
                    }
                }
            }

            return file;
        }

        /// <summary>
        /// Hands the downloaded package to the system's installer.
        /// </summary>
        private void OnVersionDownloaded(VersionDownloadedMessage message)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var intent = new Intent(Intent.ActionView);
                // The path becomes a file URI with the Android package MIME type, so the installer
                // is the app chosen to open it.
                intent.SetDataAndType(Android.Net.Uri.Parse("file://" + message.Url), "application/vnd.android.package-archive");
                // NewTask and read permission are sent with the intent to the installer.
                intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);
                try
                {
                    StartActivity(intent);
                }
                catch (ActivityNotFoundException)
                {
                    // If no app can open the package, the download error is shown.
                    ShowError(Texts.Error_Download);
                }
            });
        }
        #endregion
    }
}
