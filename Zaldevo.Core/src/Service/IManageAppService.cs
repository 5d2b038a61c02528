using System.Collections.Generic;
using System.Threading.Tasks;
using Zaldevo.Core.Dto;
using Zaldevo.Core.Models;

namespace Zaldevo.Core.Service
{
    /// <summary>
    /// App start, the player's session and the session data in AppSession.
    /// Calls throw OfflineException or OutageException when the backend cannot serve them.
    /// </summary>
    public interface IManageAppService
    {
        bool IsAuthenticated { get; }

        /// <summary>
        /// Calls app start and stores URLs, menus and the session's player in AppSession.
        /// </summary>
        Task<AppStartResult> AppStart();

        Task<SignInResult> SignIn(string username, string password);

        /// <summary>
        /// Takes up the backend session of token, or of the session cookie when token is null.
        /// </summary>
        Task<SignInResult> ReSignIn(string token = null);

        Task SignOut();

        Task<HubFeed> GetFeed();

        IList<NavigationMenuItemDto> GetHeaderMenu();

        IList<NavigationMenuItemDto> GetAppMenu();

        void UpdatePlayerInfo(PlayerInfo playerInfo);

        void UpdateAccounts(AccountDetailItemDto primaryAccount, List<AccountGroup> accounts);

        void UpdateNotification(int count);

        void UpdateBonuses(IList<Bonus> bonuses);
    }
}
