// Stand-in for MvvmCross.Platforms.Android: the Mvx application, the splash screen that runs
// the setup and the app start, the Mvx activity and fragment bases (view model, binding
// context, lifecycle calls, saved state) and the view presenter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Views
{
    /// <summary>
    /// The app's Application: it records TSetup for the setup singleton.
    /// </summary>
    public abstract class MvxAndroidApplication<TMvxAndroidSetup, TApplication> : Application
        where TMvxAndroidSetup : MvxAndroidSetup<TApplication>, new()
        where TApplication : class, IMvxApplication, new()
    {
        protected MvxAndroidApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            MvxAndroidSetupSingleton.RegisterSetupType(typeof(TMvxAndroidSetup));
        }
    }

    /// <summary>
    /// Runs the setup in OnCreate, then RunAppStartAsync on the main thread.
    /// </summary>
    public class MvxSplashScreenActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            AndroidDevice.Post(async () =>
            {
                try
                {
                    await RunAppStartAsync(bundle);
                }
                catch (Exception e)
                {
                    AndroidDevice.ReportError(e);
                }
            });
        }

        /// <summary>
        /// Starts the app through IMvxAppStart unless it has started.
        /// </summary>
        protected virtual async Task RunAppStartAsync(Bundle bundle)
        {
            if (Mvx.IoCProvider.TryResolve<IMvxAppStart>(out var appStart) && !appStart.IsStarted)
                await appStart.StartAsync();
        }
    }

    /// <summary>
    /// The view model of an Mvx activity or fragment, as the presenter sees it.
    /// </summary>
    internal interface IMvxView
    {
        IMvxViewModel ViewModelInstance { get; set; }
    }

    /// <summary>
    /// View models handed to activities by a key in their Intent, and view model state kept in
    /// a Bundle.
    /// </summary>
    internal static class MvxViewModelStore
    {
        internal const string IntentKey = "MvxViewModelKey";
        private const string StateKey = "MvxSavedState";
        private static readonly Dictionary<string, IMvxViewModel> _cache = new Dictionary<string, IMvxViewModel>();

        internal static void PutInto(Intent intent, IMvxViewModel viewModel)
        {
            var key = Guid.NewGuid().ToString();
            lock (_cache)
            {
                _cache[key] = viewModel;
            }
            intent.PutExtra(IntentKey, key);
        }

        /// <summary>
        /// Takes the view model the key names, else builds one through the IMvxViewModelLoader
        /// (whose Initialize goes on in the background); saved state is reloaded into it.
        /// </summary>
        internal static IMvxViewModel Take(string key, Bundle saved, Type viewModelType)
        {
            IMvxViewModel viewModel = null;
            lock (_cache)
            {
                if (key != null)
                    _cache.Remove(key, out viewModel);
            }
            var bundle = saved?.GetBundle(StateKey);
            var state = bundle == null ? null : new MvxBundle(bundle.KeySet().ToDictionary(k => k, k => bundle.GetString(k)));
            if (viewModel == null)
            {
                var loading = Mvx.IoCProvider.Resolve<IMvxViewModelLoader>().LoadViewModelAsync(viewModelType, null, built => viewModel = built);
                if (viewModel == null)
                    loading.GetAwaiter().GetResult();
            }
            if (state != null)
                viewModel.ReloadState(state);
            return viewModel;
        }

        internal static void Save(IMvxViewModel viewModel, Bundle outState)
        {
            var state = new MvxBundle();
            viewModel?.SaveState(state);
            var bundle = new Bundle();
            foreach (var pair in state.Data)
                bundle.PutString(pair.Key, pair.Value);
            outState.PutBundle(StateKey, bundle);
        }
    }

    /// <summary>
    /// An AppCompat activity bound to its view model; SetContentView(int) binding-inflates.
    /// </summary>
    public abstract class MvxActivity<TViewModel> : AppCompatActivity, IMvxBindingContextOwner, IMvxView
        where TViewModel : class, IMvxViewModel
    {
        public TViewModel ViewModel { get; set; }

        public IMvxBindingContext BindingContext { get; set; }

        IMvxViewModel IMvxView.ViewModelInstance
        {
            get => ViewModel;
            set => ViewModel = (TViewModel)value;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            ViewModel = (TViewModel)MvxViewModelStore.Take(Intent?.GetStringExtra(MvxViewModelStore.IntentKey), bundle, typeof(TViewModel));
            BindingContext = new MvxAndroidBindingContext(this, ViewModel);
            ViewModel.ViewCreated();
        }

        public override void SetContentView(int layoutResID)
        {
            Window.ContentParent.RemoveAllViews();
            this.BindingInflate(layoutResID, Window.ContentParent, true);
        }

        protected override void OnStart()
        {
            base.OnStart();
            ViewModel.ViewAppearing();
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel.ViewAppeared();
            (Mvx.IoCProvider.Resolve<IMvxViewPresenter>() as MvxAndroidViewPresenter)?.OnHostResumed(this);
        }

        protected override void OnPause()
        {
            ViewModel.ViewDisappearing();
            base.OnPause();
        }

        protected override void OnStop()
        {
            ViewModel.ViewDisappeared();
            base.OnStop();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            MvxViewModelStore.Save(ViewModel, outState);
        }

        protected override void OnDestroy()
        {
            ViewModel.ViewDestroy(IsFinishing);
            BindingContext.ClearAllBindings();
            base.OnDestroy();
        }
    }
}

namespace MvvmCross.Platforms.Android.Views.Fragments
{
    /// <summary>
    /// An AndroidX fragment bound to the view model the presenter gives it; every OnCreateView
    /// makes a new binding context on the current activity.
    /// </summary>
    public abstract class MvxFragment<TViewModel> : Fragment, IMvxBindingContextOwner, IMvxView
        where TViewModel : class, IMvxViewModel
    {
        public TViewModel ViewModel { get; set; }

        public IMvxBindingContext BindingContext { get; set; }

        IMvxViewModel IMvxView.ViewModelInstance
        {
            get => ViewModel;
            set => ViewModel = (TViewModel)value;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewModel.ViewCreated();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            BindingContext?.ClearAllBindings();
            BindingContext = new MvxAndroidBindingContext(Activity, ViewModel);
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnStart()
        {
            base.OnStart();
            ViewModel.ViewAppearing();
        }

        public override void OnResume()
        {
            base.OnResume();
            ViewModel.ViewAppeared();
        }

        public override void OnPause()
        {
            ViewModel.ViewDisappearing();
            base.OnPause();
        }

        public override void OnStop()
        {
            ViewModel.ViewDisappeared();
            base.OnStop();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            MvxViewModelStore.Save(ViewModel, outState);
        }

        public override void OnDestroyView()
        {
            BindingContext?.ClearAllBindings();
            base.OnDestroyView();
        }

        // The fragment manager calls it only when the fragment goes for good.
        public override void OnDestroy()
        {
            ViewModel.ViewDestroy(true);
            base.OnDestroy();
        }
    }
}

namespace MvvmCross.Platforms.Android.Presenters
{
    /// <summary>
    /// Finds the view of a view model by its exact type among the MvxActivity/MvxFragment
    /// subclasses of the setup's assembly. Activities start with the view model in their
    /// Intent; a fragment goes by its MvxFragmentPresentation into the host activity's
    /// container, once the host is the top activity (the activities above it are finished, or
    /// the host is started first).
    /// </summary>
    public class MvxAndroidViewPresenter : IMvxViewPresenter
    {
        private readonly Dictionary<Type, Type> _views = new Dictionary<Type, Type>();
        private readonly List<(Type Host, Action<FragmentActivity> Show)> _pending = new List<(Type, Action<FragmentActivity>)>();

        public MvxAndroidViewPresenter(params Assembly[] viewAssemblies)
        {
            foreach (var type in viewAssemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract))
            {
                for (var t = type.BaseType; t != null; t = t.BaseType)
                {
                    if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(MvxActivity<>) || t.GetGenericTypeDefinition() == typeof(MvxFragment<>)))
                    {
                        _views[t.GetGenericArguments()[0]] = type;
                        break;
                    }
                }
            }
        }

        public async Task<bool> Show(MvxViewModelRequest request)
        {
            var viewModel = (request as MvxViewModelInstanceRequest)?.ViewModelInstance
                ?? await Mvx.IoCProvider.Resolve<IMvxViewModelLoader>().LoadViewModelAsync(request.ViewModelType);
            if (!_views.TryGetValue(viewModel.GetType(), out var viewType))
            {
                // An unmatched view model is only logged and reported as not shown; MvvmCross
                // throws when its views container finds no view for it.
                Console.WriteLine("[Error] No view for " + viewModel.GetType().Name);
                return false;
            }
            var dispatcher = Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>();
            if (typeof(Activity).IsAssignableFrom(viewType))
            {
                await dispatcher.ExecuteOnMainThreadAsync(() => StartActivity(viewType, viewModel));
                return true;
            }
            var attribute = viewType.GetCustomAttribute<MvxFragmentPresentationAttribute>()
                ?? throw new InvalidOperationException(viewType.Name + " has no MvxFragmentPresentation");
            var hostType = attribute.ActivityHostViewModelType;
            Action<FragmentActivity> show = host => ShowFragment(host, viewType, viewModel, attribute);
            var startHost = false;
            await dispatcher.ExecuteOnMainThreadAsync(() =>
            {
                var host = HostOf(hostType);
                if (host != null && host == AndroidDevice.TopActivity)
                {
                    show(host);
                    return;
                }
                _pending.Add((hostType, show));
                if (host == null)
                    startHost = true;
                foreach (var above in AndroidDevice.Activities.SkipWhile(a => a != host).Skip(1))
                    above.Finish();
            });
            return !startHost || await Show(new MvxViewModelRequest(hostType));
        }

        public async Task<bool> Close(IMvxViewModel viewModel)
        {
            var closed = false;
            await Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() =>
            {
                foreach (var activity in AndroidDevice.Activities.Reverse())
                {
                    if (activity is IMvxView view && view.ViewModelInstance == viewModel)
                    {
                        activity.Finish();
                        closed = true;
                        return;
                    }
                    var manager = (activity as FragmentActivity)?.SupportFragmentManager;
                    var fragment = manager?.Fragments.FirstOrDefault(f => (f as IMvxView)?.ViewModelInstance == viewModel);
                    if (fragment == null)
                        continue;
                    var backStacked = fragment.GetType().GetCustomAttribute<MvxFragmentPresentationAttribute>()?.AddToBackStack == true;
                    if (backStacked && manager.BackStackEntryCount > 0 && manager.FindFragmentById(fragment.Id) == fragment)
                        manager.PopBackStackImmediate();
                    else
                        manager.BeginTransaction().Remove(fragment).CommitNow();
                    closed = true;
                    return;
                }
            });
            return closed;
        }

        /// <summary>
        /// Runs the fragments waiting for this host (its activity calls it when resumed).
        /// </summary>
        internal void OnHostResumed(FragmentActivity activity)
        {
            var viewModel = (activity as IMvxView)?.ViewModelInstance;
            var ready = _pending.Where(p => p.Host.IsInstanceOfType(viewModel)).ToList();
            _pending.RemoveAll(ready.Contains);
            ready.ForEach(p => p.Show(activity));
        }

        private static FragmentActivity HostOf(Type hostViewModelType)
        {
            return AndroidDevice.Activities.OfType<FragmentActivity>()
                .LastOrDefault(a => !a.IsFinishing && hostViewModelType.IsInstanceOfType((a as IMvxView)?.ViewModelInstance));
        }

        private static void StartActivity(Type activityType, IMvxViewModel viewModel)
        {
            var from = (Context)AndroidDevice.TopActivity ?? AndroidDevice.Application;
            var intent = new Intent(from, activityType);
            MvxViewModelStore.PutInto(intent, viewModel);
            if (AndroidDevice.TopActivity == null)
                intent.AddFlags(ActivityFlags.NewTask);
            from.StartActivity(intent);
        }

        private static void ShowFragment(FragmentActivity host, Type fragmentType, IMvxViewModel viewModel, MvxFragmentPresentationAttribute attribute)
        {
            var fragment = (Fragment)Activator.CreateInstance(fragmentType);
            ((IMvxView)fragment).ViewModelInstance = viewModel;
            var transaction = host.SupportFragmentManager.BeginTransaction()
                .Replace(attribute.FragmentContentId, fragment, fragmentType.Name);
            if (attribute.AddToBackStack)
                transaction.AddToBackStack(fragmentType.Name);
            transaction.Commit();
        }
    }
}
