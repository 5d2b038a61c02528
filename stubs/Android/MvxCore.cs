// Stand-in for MvvmCross.Platforms.Android: the setup (IoC services, binding registries, the
// app), the setup singleton, the Android globals and current top activity, the fragment
// presentation attribute, and the linker-only MvvmCross.DroidX.RecyclerView types.
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using MvvmCross.Base;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidGlobals
    {
        Context ApplicationContext { get; }
    }

    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    /// <summary>
    /// The activity on top of the device's activity stack.
    /// </summary>
    public class MvxAndroidCurrentTopActivity : IMvxAndroidCurrentTopActivity
    {
        public Activity Activity => AndroidDevice.TopActivity;
    }
}

namespace MvvmCross.Platforms.Android.Core
{
    /// <summary>
    /// Builds the setup that MvxAndroidApplication recorded, and runs its initialization once.
    /// </summary>
    public class MvxAndroidSetupSingleton
    {
        private static readonly object _lock = new object();
        private static Type _setupType;
        private static MvxAndroidSetupSingleton _instance;
        private readonly MvxAndroidSetup _setup;
        private bool _initialized;

        private MvxAndroidSetupSingleton(MvxAndroidSetup setup)
        {
            _setup = setup;
        }

        internal static void RegisterSetupType(Type setupType)
        {
            _setupType = setupType;
        }

        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext)
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    var setup = (MvxAndroidSetup)Activator.CreateInstance(_setupType);
                    setup.PlatformInitialize(applicationContext.ApplicationContext);
                    _instance = new MvxAndroidSetupSingleton(setup);
                }
                return _instance;
            }
        }

        public void EnsureInitialized()
        {
            lock (_lock)
            {
                if (!_initialized)
                    _setup.InitializeAll();
                _initialized = true;
            }
        }

        /// <summary>
        /// Forgets the setup (the device calls it when it stops the app).
        /// </summary>
        public static void Reset()
        {
            lock (_lock)
            {
                _instance = null;
            }
        }
    }

    /// <summary>
    /// Initialization: a fresh IoC container; log, messenger, view model loader, navigation,
    /// main-thread dispatcher, Android globals, current top activity, presenter and the two
    /// binding registries; InitializeFirstChance; the app (registered as IMvxApplication) and
    /// its Initialize(); the Android target bindings, then FillTargetFactories and
    /// FillValueConverters; InitializeLastChance.
    /// </summary>
    public abstract class MvxAndroidSetup : IMvxAndroidGlobals
    {
        protected Context ApplicationContext { get; private set; }

        Context IMvxAndroidGlobals.ApplicationContext => ApplicationContext;

        internal void PlatformInitialize(Context applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        internal void InitializeAll()
        {
            var ioc = MvxIoCProvider.Initialize();
            ioc.RegisterSingleton<IMvxLog>(new MvxConsoleLog());
            ioc.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            var loader = new MvxViewModelLoader();
            ioc.RegisterSingleton<IMvxViewModelLoader>(loader);
            ioc.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(null, loader));
            ioc.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(new global::Android.OS.MainThreadDispatcher());
            ioc.RegisterSingleton<IMvxAndroidGlobals>(this);
            ioc.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new MvxAndroidCurrentTopActivity());
            ioc.RegisterSingleton<IMvxViewPresenter>(new MvxAndroidViewPresenter(GetType().Assembly));
            var targetFactories = new MvxTargetBindingFactoryRegistry();
            var valueConverters = new MvxValueConverterRegistry();
            ioc.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(targetFactories);
            ioc.RegisterSingleton<IMvxValueConverterRegistry>(valueConverters);

            InitializeFirstChance();
            var app = CreateApp();
            ioc.RegisterSingleton(app);
            app.Initialize();
            MvxAndroidBindingBuilder.FillTargetFactories(targetFactories);
            FillTargetFactories(targetFactories);
            FillValueConverters(valueConverters);
            InitializeLastChance();
        }

        protected virtual void InitializeFirstChance()
        {
        }

        protected virtual void InitializeLastChance()
        {
        }

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
        }

        protected virtual void FillValueConverters(IMvxValueConverterRegistry registry)
        {
        }

        protected abstract IMvxApplication CreateApp();
    }

    public abstract class MvxAndroidSetup<TApplication> : MvxAndroidSetup where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp()
        {
            return new TApplication();
        }
    }
}

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    /// <summary>
    /// Shows the fragment in the container FragmentContentId of the activity whose view model
    /// is ActivityHostViewModelType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxFragmentPresentationAttribute : Attribute
    {
        public MvxFragmentPresentationAttribute(Type activityHostViewModelType = null, int fragmentContentId = global::Android.Resource.Id.Content, bool addToBackStack = false)
        {
            ActivityHostViewModelType = activityHostViewModelType;
            FragmentContentId = fragmentContentId;
            AddToBackStack = addToBackStack;
        }

        public Type ActivityHostViewModelType { get; set; }
        public int FragmentContentId { get; set; }
        public bool AddToBackStack { get; set; }
    }
}

namespace MvvmCross.DroidX.RecyclerView
{
    /// <summary>
    /// Linker-only type.
    /// </summary>
    public class MvxRecyclerView
    {
        public MvxRecyclerView(Context context, global::Android.Util.IAttributeSet attrs)
        {
        }
    }
}

namespace MvvmCross.DroidX.RecyclerView.ItemTemplates
{
    /// <summary>
    /// Linker-only type.
    /// </summary>
    public class MvxDefaultTemplateSelector
    {
    }
}
