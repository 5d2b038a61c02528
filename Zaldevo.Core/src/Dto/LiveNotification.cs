namespace Zaldevo.Core.Dto
{
    /// <summary>
    /// A page's get/set notification request; Context comes back in the response.
    /// </summary>
    public class LiveNotification
    {
        public string Context { get; set; }

        public string Key1 { get; set; }

        public string Key2 { get; set; }

        public bool Selected { get; set; }

        public string TagValue { get; set; }

        public string Data { get; set; }

        public int TTL { get; set; }
    }
}
