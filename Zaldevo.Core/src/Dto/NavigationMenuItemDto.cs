using System.Collections.Generic;

namespace Zaldevo.Core.Dto
{
    /// <summary>
    /// A menu entry as app start delivers it. ActionType, Target and Type hold enum names
    /// (MenuActionType, MenuTarget, MenuType); Action is the absolute URL for BrowserNavigate.
    /// </summary>
    public class NavigationMenuItemDto
    {
        public string Title { get; set; }

        public string Icon { get; set; }

        public string Action { get; set; }

        public string ActionType { get; set; }

        public string Target { get; set; }

        public string Type { get; set; }

        public bool IsVisible { get; set; } = true;

        public List<NavigationMenuItemDto> Items { get; set; }
    }
}
