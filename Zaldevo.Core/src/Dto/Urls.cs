namespace Zaldevo.Core.Dto
{
    /// <summary>
    /// Absolute addresses of the pages the app opens, delivered by app start.
    /// SupportPhone and SupportPhone2 are tel: URIs.
    /// </summary>
    public class Urls
    {
        public string Hub { get; set; }

        public string RecoverPassword { get; set; }

        public string SupportPhone { get; set; }

        public string SupportPhone2 { get; set; }

        public string Withdraw { get; set; }

        public string Deposit { get; set; }

        public string Settings { get; set; }
    }
}
