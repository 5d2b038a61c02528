namespace Zaldevo.Core.Dto
{
    /// <summary>
    /// One balance row of a player's account: a name, an amount and its currency.
    /// </summary>
    public class AccountDetailItemDto
    {
        public string Name { get; set; }

        public decimal Value { get; set; }

        public string Currency { get; set; }
    }
}
