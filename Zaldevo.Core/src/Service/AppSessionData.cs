using System;
using System.Collections.Generic;
using Zaldevo.Core.Dto;

namespace Zaldevo.Core.Service
{
    /// <summary>
    /// Serialized session payload; members marked JsonIgnore are per-player data that survive only
    /// in memory or via UserProfile.
    /// </summary>
    public class AppSessionData
    {
        /// <summary>
        /// session token
        /// </summary>
        public string Token { get; set; }

        public string HubUrl { get; set; }

        /// <summary>
        /// menu items available to player in this application
        /// </summary>
        IList<NavigationMenuItemDto> _navigationMenuItems;
        public IList<NavigationMenuItemDto> MenuDefinition
        {
            get { return _navigationMenuItems; }
            set { _navigationMenuItems = value; }
        }
        /// <summary>
        /// App bar definition
        /// </summary>
        public IList<NavigationMenuItemDto> HeaderDefinition { get; set; }

        /// <summary>
        /// Footerbar definition
        /// </summary>
        public IList<NavigationMenuItemDto> FooterDefinition { get; set; }
        /// <summary>
        /// contains URLs that can be loaded in app (or rather, restricts where app can go to)
        /// </summary>
        public Urls Urls { get; set; }
        /// <summary>
        /// player nickname
        /// </summary>
        public string NickName { get; set; }

        /// <summary>
        /// Most important account detail on header
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public AccountDetailItemDto PrimaryAccount { get; set; }

        /// <summary>
        /// player accounts
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<AccountGroup> Accounts { get; set; }

        /// <summary>
        /// user bonuses
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public IList<Bonus> Bonuses { get; set; }


        /// <summary>
        /// timestamp of sign in so we dont have worry about timezones 
        /// on what was the time  signed in
        /// </summary>
        public DateTime? SignOnTime { get; set; }

        /// <summary>
        /// unique id of player - should be random uid.
        /// </summary>
        public string SecureId { get; set; }

        
        public int NotificationCount { get; set; }

        public IList<NotificationGroup> Notifications { get; set; }

        /// <summary>
        /// overrride menu items
        /// </summary>
        public IList<NavigationMenuItemDto> PlayerMenuDefinition { get; set; }

        public HubFeed HubFeed { get; set; }

        /// <summary>
        /// indicates wether player has given marketing consent or not
        /// </summary>
        public bool IsMarketingConsent { get; set; }

        /// <summary>
        /// Drops only the JsonIgnore player data; token, SecureId and URLs stay.
        /// </summary>
        public  void ClearSession()
        {
            PrimaryAccount = null;
            Accounts = null;
            Bonuses = null;
        }

        /// <summary>
        /// identifies if data belongs to user profile or appsession
        /// </summary>
        /// <param name="p"></param>
        public void CopyToUserProfile(UserProfile p)
        {
            // Copies only when the profile belongs to this session's player, compared
            // case-insensitively; a null SecureId on both sides also counts as a match.
            if (string.Equals(p.SecureId, SecureId, StringComparison.InvariantCultureIgnoreCase))
            {              
                p.NickName = NickName;
                
                // Null session values never overwrite what the profile already holds, while
                // marketing consent is always copied.
                if (this.PrimaryAccount != null)
                {
                    p.PrimaryAccount = PrimaryAccount;
                }
                if (this.Accounts != null)
                {
                    p.Accounts = this.Accounts;
                }
                if (this.Bonuses != null)
                {
                    p.Bonuses = this.Bonuses;
                }
                p.IsMarketingConsent = this.IsMarketingConsent;
              
            }            
        }

        /// <summary>
        /// identified which data belongs for session store
        /// </summary>
        /// <param name="p"></param>
        public void CopyToSession(UserProfile p)
        {
            // Mirror of CopyToUserProfile: same player check, null profile values keep the session
            // values.
            if (string.Equals(p.SecureId, SecureId, StringComparison.InvariantCultureIgnoreCase))
            {                
                if (p.PrimaryAccount != null)
                {
                    this.PrimaryAccount = p.PrimaryAccount;
                }
                if (p.Accounts != null)
                {
                    this.Accounts = p.Accounts;
                }
                if (p.Bonuses != null)
                {
                    this.Bonuses = p.Bonuses;
                }

                this.IsMarketingConsent = p.IsMarketingConsent;
            }
        }
    }
}
