/*
 * Wraps one account group for an expandable list: the view model itself enumerates as the group's
 * rows and tracks whether the group is expanded.
 */
using System.Collections;
using System.Collections.Generic;
using Zaldevo.Core.Dto;

namespace Zaldevo.Core.ViewModels.Menu
{
    /// <summary>
    /// One account group of the user panel; its rows are the group an expandable list shows.
    /// </summary>
    public class AccountViewModel : MvvmCross.ViewModels.MvxNotifyPropertyChanged, IEnumerable<AccountDetailItemDto>
    {
        public string Title { get; set; }

        public IList<AccountDetailItemDto> Items { get; set; } = new List<AccountDetailItemDto>();

        private bool _expanded;
        public bool Expanded
        {
            get { return _expanded; }
            set
            {
                _expanded = value;
                // Raises a change on every set, even when the value is the same.
                RaisePropertyChanged(() => Expanded);
            }
        }

        public static AccountViewModel Create(AccountGroup group)
        {
            return new AccountViewModel
            {
                Title = group.Title,
                Items = group.Items ?? new List<AccountDetailItemDto>()
            };
        }

        public IEnumerator<AccountDetailItemDto> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
