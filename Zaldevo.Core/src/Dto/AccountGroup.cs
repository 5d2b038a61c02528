using System.Collections.Generic;

namespace Zaldevo.Core.Dto
{
    /// <summary>
    /// A titled group of account rows, shown as one expandable entry.
    /// </summary>
    public class AccountGroup
    {
        public string Title { get; set; }

        public List<AccountDetailItemDto> Items { get; set; } = new List<AccountDetailItemDto>();
    }
}
