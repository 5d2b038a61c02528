using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zaldevo.Core.Dto;

namespace Zaldevo.Core.ViewModels.Menu
{
    /// <summary>
    /// A top-level menu entry; its child entries are the group an expandable list shows under it.
    /// </summary>
    public class MenuItemViewModel : BasicMenuItemViewModel, IEnumerable<BasicMenuItemViewModel>
    {
        public MenuTarget Target { get; set; }

        public MenuType Type { get; set; }

        public IList<BasicMenuItemViewModel> Items { get; set; } = new List<BasicMenuItemViewModel>();

        /// <summary>
        /// True when a separator entry stands right before this one in the shown menu.
        /// </summary>
        public bool HasSeparator { get; set; }

        private bool _expanded;
        public bool Expanded
        {
            get { return _expanded; }
            set
            {
                _expanded = value;
                RaisePropertyChanged(() => Expanded);
            }
        }

        /// <summary>
        /// Builds an entry from its definition; null when the entry is not shown. A definition
        /// whose action, target or type is unknown throws.
        /// </summary>
        public static MenuItemViewModel Create(NavigationMenuItemDto dto)
        {
            if (dto == null || !dto.IsVisible)
                return null;

            return new MenuItemViewModel
            {
                Title = dto.Title,
                Icon = dto.Icon,
                Url = dto.Action,
                MenuActionType = Parse<MenuActionType>(dto.ActionType, MenuActionType.BrowserNavigate),
                Target = Parse<MenuTarget>(dto.Target, MenuTarget.Both),
                Type = Parse<MenuType>(dto.Type, MenuType.Item),
                Items = (dto.Items ?? new List<NavigationMenuItemDto>())
                    .Where(x => x != null && x.IsVisible)
                    .Select(x => new BasicMenuItemViewModel
                    {
                        Title = x.Title,
                        Icon = x.Icon,
                        Url = x.Action,
                        MenuActionType = Parse<MenuActionType>(x.ActionType, MenuActionType.BrowserNavigate)
                    })
                    .ToList<BasicMenuItemViewModel>()
            };
        }

        /// <summary>
        /// Called by MenuHelper.Filter with the entry shown before this one (null for the first).
        /// </summary>
        public void Update(MenuItemViewModel self, MenuItemViewModel previous)
        {
            self.HasSeparator = previous != null && previous.Type == MenuType.Separator;
        }

        public IEnumerator<BasicMenuItemViewModel> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static T Parse<T>(string value, T missing) where T : struct
        {
            if (string.IsNullOrEmpty(value))
                return missing;
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}
