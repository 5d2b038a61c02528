/*
 * Drives the sign-in screen: the login command runs the sign-in on a background task and reports
 * start, failure text and stop to the view through one interaction. On success, or when offline,
 * it navigates to MainViewModel. The password-recovery and registration commands also open
 * MainViewModel, passing a URL read from the app session data.
 */
using MvvmCross.Commands;
using MvvmCross.Localization;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Zaldevo.Core.Dto;
using Zaldevo.Core.Service;
using Zaldevo.Core.ViewModels.Settings;

namespace Zaldevo.Core.ViewModels.Main
{
	public class LoginModel : BaseViewModel
	{
		private IManageAppService _manageAppService;
		private IMvxNavigationService _navigationService;
	    private IMvxMessenger _mvxMessenger;
	    private ILogService _logService;
		/// <summary>
		/// One parameterless interaction carries several events, so LoginViewInteractType and
		/// Message must be set before each Raise for the view to read them.
		/// </summary>
		private MvxInteraction _messageInteraction = new MvxInteraction();

		public LoginModel(IManageAppService manageAppService, IMvxTextProvider mvxText,
			IMvxNavigationService navigationService, IMvxMessenger mvxMessenger, ILogService logservice)
		{
			LoginClickedCommand = new MvxAsyncCommand(OnLogin);
			ForgottenPasswordCommand = new MvxAsyncCommand(OnForgottenPassword);
			RegistrationCommand = new MvxAsyncCommand(OnRegistration);
			_manageAppService = manageAppService;
			_navigationService = navigationService;
		    _mvxMessenger = mvxMessenger;
		    _logService = logservice;
		}

		[Required] public string Password { get; set; }
		[Required] public string Username { get; set; }
		public bool Remember { get; set; } = true;
		public bool Error { get; set; } = true;

		public MvxAsyncCommand ForgottenPasswordCommand { get; }
		public MvxAsyncCommand RegistrationCommand { get; }
		public MvxAsyncCommand LoginClickedCommand { get; }

		public IMvxInteraction MessageInteraction => _messageInteraction;
		public string Message { get; set; }
		public LoginViewInteractType LoginViewInteractType { get; set; }

		private async Task OnLogin()
		{
			// Task.Run moves the whole sign-in, including the raises and navigation, off the
			// calling thread, and the command completes only after Login finishes.
			await Task.Run(async () => { await Login(); });
		}

		private async Task Login()
		{
			try
			{
				LoginViewInteractType = LoginViewInteractType.StartLoginProgerss;
				_messageInteraction.Raise();

				var lr = await _manageAppService.SignIn(Username, Password);
				if (!lr.IsSuccessful)
				{
					LoginViewInteractType = LoginViewInteractType.LoginError;
					Message = lr.Message;
					_messageInteraction.Raise();
				}
				else
				{
				    // PlayerInfo may be null; then a null SecureId is passed along with the typed
				    // username.
				    _logService.SetUserId(lr?.PlayerInfo?.SecureId,this.Username);
					await _navigationService.Navigate<MainViewModel>();
				}
			}
			catch (OfflineException off)
			{
				// Being offline still lets the user into MainViewModel; the exception is only
				// logged.
				await _navigationService.Navigate<MainViewModel>();
				_logService.Error(off);
			}
			catch (Exception ex)
			{
				_errorInteract.Raise(TextSource.GetText("Error_Ooops"));
				_logService.Error(ex);
			}
			finally
			{
				// Runs on every path, including after navigation, so a stop-progress event always
				// follows the start event.
				LoginViewInteractType = LoginViewInteractType.StopLoginProgerss;
				_messageInteraction.Raise();
			}
		}

		private async Task OnForgottenPassword()
		{
			// If the session data holds no recovery URL, the command does nothing.
			var url = Service.AppSession.Data?.Urls?.RecoverPassword;
			if (url != null)
				await _navigationService.Navigate<MainViewModel, MainViewModelNavParam>(new MainViewModelNavParam
				{
					Url = url
				});
		}

		private async Task OnRegistration()
		{
			// The target is the header entry whose Icon matches case-insensitively. A missing
			// session, header list or match leaves the command doing nothing.
			var item = Service.AppSession.Data?.HeaderDefinition?
				.FirstOrDefault(x => "header_register_icon".Equals(x.Icon, StringComparison.InvariantCultureIgnoreCase));
			if (item != null)
				await _navigationService.Navigate<MainViewModel, MainViewModelNavParam>(new MainViewModelNavParam
				{
					Url = item.Action
				});
		}

	    public override void ViewAppeared()
	    {
	        base.ViewAppeared();
	    }
	}
}
