using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Zaldevo.Core.ViewModels.Main;

namespace Zaldevo.Core
{
    /// <summary>
    /// Opens the main container; a MainContainerViewModelNavParam hint (a tapped notification)
    /// is handed on so the container opens its page.
    /// </summary>
    public class AppStart : IMvxAppStart
    {
        private readonly IMvxNavigationService _navigationService;

        public AppStart(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public bool IsStarted { get; private set; }

        public void Start(object hint = null)
        {
            StartAsync(hint).GetAwaiter().GetResult();
        }

        public async Task StartAsync(object hint = null)
        {
            IsStarted = true;
            await _navigationService.Navigate<MainContainerViewModel, MainContainerViewModelNavParam>(hint as MainContainerViewModelNavParam);
        }
    }
}
