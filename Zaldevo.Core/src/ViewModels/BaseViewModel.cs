/*
 * Common base for the view models. It exposes a language binder for text, an Offline flag that
 * notifies bindings, an error interaction that views can subscribe to, and a Back command. The
 * Back command closes this view model through the navigation service.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Threading.Tasks;

namespace Zaldevo.Core.ViewModels
{
    /// <summary>
    /// Общий предок для всех моделей видов
    /// </summary>
    public abstract class BaseViewModel : MvxViewModel
    {
        /// <summary>
        /// Creates a new binder on every read, not a cached one.
        /// </summary>
        public IMvxLanguageBinder TextSource => new MvxLanguageBinder("", "");

        
        private bool _offline = false;

        public bool Offline
        {
            get { return _offline; }
            set
            {
                _offline = value;
                // Notifies bindings, so views follow Offline changes made from code.
                RaisePropertyChanged(() => Offline);
            }
        }

        /// <summary>
        /// Protected so subclasses can raise errors on it; views see it only as the read-only
        /// ErrorInteract.
        /// </summary>
        protected MvxInteraction<string> _errorInteract = new MvxInteraction<string>();
        public IMvxInteraction<string> ErrorInteract => _errorInteract;

        public IMvxAsyncCommand BackCommand { get; private set; }

        protected async Task OnGoBack()
        {
            // Resolved from the IoC container at each call, because the constructor receives no
            // services.
            var nav = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            await nav.Close(this);
        }

        public BaseViewModel()
        {
            // Created in the constructor, so every subclass gets a working BackCommand without
            // extra setup.
            BackCommand = new MvxAsyncCommand(OnGoBack);
        }
    }
}
