using System.Collections.Generic;

namespace Zaldevo.Core.Dto
{
    /// <summary>
    /// The signed-in player as the backend or the page reports it. Token is the backend session.
    /// </summary>
    public class PlayerInfo
    {
        public string SecureId { get; set; }

        public string PlayerId { get; set; }

        public string NickName { get; set; }

        public bool IsSignedIn { get; set; }

        public string Token { get; set; }

        public bool IsMarketingConsent { get; set; }

        public AccountDetailItemDto PrimaryAccount { get; set; }

        public List<AccountGroup> Accounts { get; set; }

        public IList<Bonus> Bonuses { get; set; }
    }
}
