// Stand-in for MvvmCross ViewModels: view model base and lifecycle, bundles, application and app
// start, navigation requests, interactions and the observable collection.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public interface IMvxViewModel
    {
        void ViewCreated();
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
        void ViewDestroy(bool viewFinishing = true);
        void Prepare();
        Task Initialize();
        void SaveState(IMvxBundle state);
        void ReloadState(IMvxBundle state);
    }

    public interface IMvxViewModel<TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public interface IMvxViewModelResult<TResult> : IMvxViewModel
    {
        TaskCompletionSource<object> CloseCompletionSource { get; set; }
    }

    public interface IMvxViewModel<TParameter, TResult> : IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>
    {
    }

    /// <summary>
    /// INotifyPropertyChanged base. Changes are raised through the main-thread dispatcher when
    /// one is registered, otherwise on the calling thread.
    /// </summary>
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            return RaisePropertyChanged(((MemberExpression)body).Member.Name);
        }

        public Task RaisePropertyChanged([CallerMemberName] string whichProperty = "")
        {
            return RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));
        }

        /// <summary>
        /// Raises with an empty name, which tells listeners that every property changed.
        /// </summary>
        public Task RaiseAllPropertiesChanged()
        {
            return RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));
        }

        public Task RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            if (Mvx.IoCProvider.TryResolve<IMvxMainThreadAsyncDispatcher>(out var dispatcher))
                return dispatcher.ExecuteOnMainThreadAsync(() => PropertyChanged?.Invoke(this, args));
            PropertyChanged?.Invoke(this, args);
            return Task.CompletedTask;
        }
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void ViewCreated()
        {
        }

        public virtual void ViewAppearing()
        {
        }

        public virtual void ViewAppeared()
        {
        }

        public virtual void ViewDisappearing()
        {
        }

        public virtual void ViewDisappeared()
        {
        }

        public virtual void ViewDestroy(bool viewFinishing = true)
        {
        }

        public virtual void Prepare()
        {
        }

        public virtual Task Initialize()
        {
            return Task.CompletedTask;
        }

        public void SaveState(IMvxBundle state)
        {
            SaveStateToBundle(state);
        }

        public void ReloadState(IMvxBundle state)
        {
            ReloadFromBundle(state);
        }

        protected virtual void SaveStateToBundle(IMvxBundle bundle)
        {
        }

        protected virtual void ReloadFromBundle(IMvxBundle state)
        {
        }
    }

    /// <summary>
    /// Empty view model (used by the default app start).
    /// </summary>
    public class MvxNullViewModel : MvxViewModel
    {
    }

    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }

    public class MvxBundle : IMvxBundle
    {
        public MvxBundle(IDictionary<string, string> data = null)
        {
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; }
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType, IMvxBundle presentationBundle = null)
        {
            ViewModelType = viewModelType;
            PresentationBundle = presentationBundle;
        }

        public Type ViewModelType { get; set; }
        public IMvxBundle PresentationBundle { get; set; }
    }

    /// <summary>
    /// A request carrying the view model already built and prepared.
    /// </summary>
    public class MvxViewModelInstanceRequest : MvxViewModelRequest
    {
        public MvxViewModelInstanceRequest(IMvxViewModel viewModelInstance, IMvxBundle presentationBundle = null)
            : base(viewModelInstance.GetType(), presentationBundle)
        {
            ViewModelInstance = viewModelInstance;
        }

        public IMvxViewModel ViewModelInstance { get; set; }
    }

    /// <summary>
    /// Builds view models through IoC and runs their start of life.
    /// </summary>
    public interface IMvxViewModelLoader
    {
        /// <summary>
        /// Constructs the type by constructor injection, reloads savedState when given, calls
        /// Prepare(), then prepare (e.g. Prepare(parameter)) and starts Initialize().
        /// </summary>
        Task<IMvxViewModel> LoadViewModelAsync(Type viewModelType, IMvxBundle savedState = null, Action<IMvxViewModel> prepare = null);
    }

    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        public MvxViewModelLoader()
        {
        }

        /// <summary>
        /// The locator collection is ignored, and view models are always built straight through the
        /// container rather than by a locator taken from it as in MvvmCross.
        /// </summary>
        public MvxViewModelLoader(IMvxViewModelLocatorCollection locators)
        {
        }

        public Task<IMvxViewModel> LoadViewModelAsync(Type viewModelType, IMvxBundle savedState = null, Action<IMvxViewModel> prepare = null)
        {
            var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(viewModelType);
            if (savedState != null)
                viewModel.ReloadState(savedState);
            viewModel.Prepare();
            prepare?.Invoke(viewModel);
            // As in MvvmCross 7, Initialize goes on in the background while the view is shown.
            _ = viewModel.Initialize().ContinueWith(t => Console.WriteLine("[Error] Initialize: " + t.Exception.GetBaseException()),
                TaskContinuationOptions.OnlyOnFaulted);
            // The Initialize task is not kept anywhere, so callers cannot await or observe it,
            // while MvvmCross stores it on the view model as its InitializeTask.
            return Task.FromResult(viewModel);
        }
    }

    public interface IMvxApplication
    {
        void Initialize();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// The creatable types of the assembly that declares the application class.
        /// </summary>
        protected IEnumerable<Type> CreatableTypes()
        {
            return GetType().Assembly.CreatableTypes();
        }

        protected void RegisterCustomAppStart<TMvxAppStart>() where TMvxAppStart : class, IMvxAppStart
        {
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxAppStart, TMvxAppStart>();
        }

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            RegisterCustomAppStart<MvxAppStart<TViewModel>>();
        }
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
        Task StartAsync(object hint = null);
        bool IsStarted { get; }
    }

    /// <summary>
    /// App start base: StartAsync navigates to the first view model once.
    /// </summary>
    public abstract class MvxAppStart : IMvxAppStart
    {
        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            Application = application;
            NavigationService = navigationService;
        }

        protected IMvxApplication Application { get; }
        protected IMvxNavigationService NavigationService { get; }
        public bool IsStarted { get; private set; }

        /// <summary>
        /// Starts without waiting; a failure is written to the console.
        /// </summary>
        public void Start(object hint = null)
        {
            StartAsync(hint).ContinueWith(t => Console.WriteLine("[Error] App start failed: " + t.Exception),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Nothing here stops a second call from navigating again, and Application is stored but
        /// never asked to run its startup. MvvmCross guards against a repeated start and runs the
        /// application's startup before navigating to the first view model.
        /// </summary>
        public async Task StartAsync(object hint = null)
        {
            await NavigateToFirstViewModel(hint);
            IsStarted = true;
        }

        protected abstract Task NavigateToFirstViewModel(object hint = null);
    }

    public class MvxAppStart<TViewModel> : MvxAppStart where TViewModel : IMvxViewModel
    {
        public MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
            : base(application, navigationService)
        {
        }

        protected override Task NavigateToFirstViewModel(object hint = null)
        {
            return NavigationService.Navigate<TViewModel>();
        }
    }

    public interface IMvxInteraction
    {
        event EventHandler Requested;
    }

    public interface IMvxInteraction<T>
    {
        event EventHandler<MvxValueEventArgs<T>> Requested;
    }

    public class MvxInteraction : IMvxInteraction
    {
        public event EventHandler Requested;

        public void Raise()
        {
            Requested?.Invoke(this, EventArgs.Empty);
        }
    }

    public class MvxInteraction<T> : IMvxInteraction<T>
    {
        public event EventHandler<MvxValueEventArgs<T>> Requested;

        public void Raise(T request)
        {
            Requested?.Invoke(this, new MvxValueEventArgs<T>(request));
        }
    }

    public static class MvxInteractionExtensions
    {
        /// <summary>
        /// The interaction holds the returned subscription weakly and the subscription holds
        /// the handler: keep the subscription for as long as the handler should run.
        /// </summary>
        public static IDisposable WeakSubscribe(this IMvxInteraction interaction, EventHandler<EventArgs> handler)
        {
            // MvvmCross does the opposite: it keeps the handler's target weakly and lets the
            // interaction keep the subscription alive. There the handler stops when its target is
            // collected, while here it stops once the returned subscription is collected.
            var subscription = new MvxInteractionSubscription(interaction, handler);
            return subscription;
        }

        private sealed class MvxInteractionSubscription : IDisposable
        {
            private readonly EventHandler<EventArgs> _handler;
            private IMvxInteraction _interaction;
            private EventHandler _relay;

            public MvxInteractionSubscription(IMvxInteraction interaction, EventHandler<EventArgs> handler)
            {
                _handler = handler;
                _interaction = interaction;
                var weak = new WeakReference<MvxInteractionSubscription>(this);
                EventHandler relay = null;
                relay = (s, e) =>
                {
                    if (weak.TryGetTarget(out var live))
                        live._handler(s, e);
                    else
                        interaction.Requested -= relay;
                };
                _relay = relay;
                interaction.Requested += relay;
            }

            public void Dispose()
            {
                if (_interaction != null)
                    _interaction.Requested -= _relay;
                _interaction = null;
            }
        }
    }

    /// <summary>
    /// This collection has no AddRange, RemoveRange or ReplaceWith, which the MvvmCross collection
    /// offers. SwitchTo is its only bulk change.
    /// </summary>
    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
        public MvxObservableCollection()
        {
        }

        public MvxObservableCollection(IEnumerable<T> items) : base(items)
        {
        }

        /// <summary>
        /// Replaces the content with items and raises a single Reset.
        /// </summary>
        public virtual void SwitchTo(IEnumerable<T> items)
        {
            var list = new List<T>(items);
            Items.Clear();
            foreach (var item in list)
                Items.Add(item);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
