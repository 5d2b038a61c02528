/*
 * Builds menu item view models from navigation DTOs, filters them by sign-in state and runs the
 * action of a chosen item. CreateMenu makes the full list and skips entries that fail or convert
 * to null. Filter then picks what to show and links each item to the entry before it. ExecuteMenu
 * dispatches on the action type: browser navigation through the domain filter and request
 * interceptor, sign-out, a support phone call, or the settings and diagnostic pages. It reads and
 * writes the shared AppSession data and resolves some services from the IoC container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Zaldevo.Core.Dto;
using Zaldevo.Core.Service;
using Zaldevo.Core.ViewModels.Main;
using Zaldevo.Core.ViewModels.Menu;
using Zaldevo.Core.ViewModels.Settings;

namespace Zaldevo.Core.ViewModels.Menu
{
    /// <summary>
    /// Класс со статическими методами, принимающими участие в определении пунктов меню
    /// </summary>
    public class MenuHelper
    {
        /// <summary>
        /// Фильтрация пунктов меню
        /// </summary>
        public static IList<MenuItemViewModel> Filter(IList<MenuItemViewModel> model, bool auth)
        {
            // A null input gives null, not an empty list; callers must allow for both.
            if (model == null)
                return null;
            // Both-target entries always pass; Authenticated entries pass only when auth is true,
            // NotAuthorized entries only when it is false.
            var filteredItems = model.Where(itemdto =>
                  (auth && itemdto.Target == MenuTarget.Authenticated) || itemdto.Target == MenuTarget.Both ||
                  (!auth && itemdto.Target == MenuTarget.NotAuthorized));


            // Only entries of type Item reach the result, but every filtered entry counts as a
            // predecessor. Example: filtered [A Item, B other, C Item] gives [A, C], with C
            // updated against B.
            var res = new List<MenuItemViewModel>();
            MenuItemViewModel previous = null;
            var filteredList = filteredItems.ToList();
            foreach (var vm in filteredList)
            {
                if (vm.Type == MenuType.Item)
                {
                    // Mutates the shared item instances, so repeated calls update them again
                    // against the new predecessor.
                    vm.Update(vm, previous);
                    res.Add(vm);
                }
                // Set after the type check, so non-Item entries still become the previous entry
                // for the next item.
                previous = vm;
            }
            return res;
        }

        /// <summary>
        /// Конвертация пунктов меню из дто-шных в модели
        /// </summary>
        public static List<MenuItemViewModel> CreateMenu(IList<NavigationMenuItemDto> menu, IMvxLog log = null)
        {
            // A null menu gives an empty list, never null.
            var list = new List<MenuItemViewModel>();
            if (menu != null)
            {
                foreach (var dto in menu)
                {
                    // Each DTO is converted on its own, so one bad entry is logged and skipped
                    // while the others still load.
                    try
                    {
                        MenuItemViewModel item = MenuItemViewModel.Create(dto);
                        // Create may return null, for instance for an unknown entry; such entries
                        // are dropped silently.
                        if (item != null)
                            list.Add(item);
                    }
                    catch (Exception ex)
                    {
                        // Logging is optional; without a log the failure is swallowed with no
                        // trace.
                        log?.Error("Cant create menu item");
                        log?.Error(ex.ToString());
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Выполнение действия при выборе пункта меню
        /// </summary>
        public static async Task ExecuteMenu(BasicMenuItemViewModel obj,
            IMvxNavigationService navigationService, IManageAppService manageAppService,
            IMvxMessenger messenger, IPhoneApi phone)
        {
            if (obj.MenuActionType == MenuActionType.BrowserNavigate)
            {
                // The count is reset and then published, so subscribers read the new value from
                // AppSession.
                AppSession.Data.NotificationCount = -1;
                messenger.Publish(new NotificationCountChangedMessage(obj));
                var log = Mvx.IoCProvider.Resolve<ILogService>();
                log.LogEvent("navigate", "url", obj.Url);
                // Both services come from the IoC container on each call rather than as
                // parameters.
                var df = Mvx.IoCProvider.Resolve<IDomainFilter>();
                var ri = Mvx.IoCProvider.Resolve<IRequestInterceptor>();
                // URLs accepted by the domain filter go to its OpenInBrowser and bypass the
                // interceptor and the main page.
                if (df.CheckDomain(obj.Url))
                {
                    df.OpenInBrowser(obj.Url);
                }
                else
                {
                    // Handled means the interceptor has dealt with the URL and nothing more
                    // happens. NavigateToNewUrl swaps in its URL. Any other result keeps the menu
                    // URL.
                    ShouldInterceptResult rir = ri.ShouldIntercept(obj.Url);
                    var urltocontinue = obj.Url;
                    if (rir.Action != ShouldInterceptResult.ResultAction.Handled)
                    {
                        if (rir.Action == ShouldInterceptResult.ResultAction.NavigateToNewUrl)
                        {
                            urltocontinue = rir.Url;
                        }
                        // Opens the main view model with the resulting URL as its navigation
                        // parameter.
                        await navigationService.Navigate<MainViewModel, MainViewModelNavParam>(new MainViewModelNavParam()
                            {Url = urltocontinue});
                    }

                }
                    
            }
            else if ((obj.MenuActionType == MenuActionType.SignOut))
            {
                // Action types not matched by any branch do nothing.
                await manageAppService.SignOut();
            }
            else if ((obj.MenuActionType == MenuActionType.InfoPhone))
            {
                // With no session URLs or no support phone, the choice is ignored silently.
                if(AppSession.Data.Urls?.SupportPhone!=null)
                    phone.Call(AppSession.Data.Urls.SupportPhone);
            }
            else if ((obj.MenuActionType == MenuActionType.Settings))
            {
                // Navigation failures are written to the console and swallowed, so a menu choice
                // never throws from here.
                try
                {
                    await navigationService.Navigate<LocalSettingsViewModel>();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            else if ((obj.MenuActionType == MenuActionType.Diagnostic))
            {
                try
                {
                    await navigationService.Navigate<DebugViewModel>();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
        }
    }
}
