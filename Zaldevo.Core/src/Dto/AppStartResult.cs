using System.Collections.Generic;

namespace Zaldevo.Core.Dto
{
    /// <summary>
    /// Answer of the app start call: URLs, menus, the session's player (null when none) and the
    /// latest app build with its download address.
    /// </summary>
    public class AppStartResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public PlayerInfo PlayerInfo { get; set; }

        public Urls Urls { get; set; }

        public string HubUrl { get; set; }

        public IList<NavigationMenuItemDto> HeaderDefinition { get; set; }

        public IList<NavigationMenuItemDto> FooterDefinition { get; set; }

        public IList<NavigationMenuItemDto> MenuDefinition { get; set; }

        public int LatestBuild { get; set; }

        public string DownloadUrl { get; set; }

        public bool IsOK()
        {
            return Success;
        }
    }
}
