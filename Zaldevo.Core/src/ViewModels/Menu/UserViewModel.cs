/*
 * Extends the side menu's view model with whether the user panel is open, set from
 * ChangeUserPanelVisibilityMessage and raised to the view.
 */
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Zaldevo.Core.Configuration;
using Zaldevo.Core.Service;

namespace Zaldevo.Core.ViewModels.Menu
{
    /// <summary>
    /// The user panel (right drawer): the side menu's values, plus whether the panel is open.
    /// </summary>
    public class UserViewModel : MenuViewModel
    {
        /// <summary>
        /// Held for the view model's lifetime, because MvvmCross messenger subscriptions are weak
        /// by default and end once their token is collected.
        /// </summary>
        private readonly MvxSubscriptionToken _visibilityToken;

        public UserViewModel(IMvxNavigationService navigationService,
            IManageAppService manageAppService,
            IMvxMessenger messenger,
            IMvxLog log,
            IPropertyReader propertyReader,
            IPhoneApi phoneApi,
            ILogService logservice)
            : base(navigationService, manageAppService, messenger, log, propertyReader, phoneApi, logservice)
        {
            _visibilityToken = messenger.Subscribe<ChangeUserPanelVisibilityMessage>(m => IsFragmentVisible = m.IsVisible);
        }

        private bool _isFragmentVisible;
        public bool IsFragmentVisible
        {
            get { return _isFragmentVisible; }
            set
            {
                _isFragmentVisible = value;
                // Raises a change for every message, even when the visibility has not changed.
                RaisePropertyChanged(() => IsFragmentVisible);
            }
        }
    }
}
