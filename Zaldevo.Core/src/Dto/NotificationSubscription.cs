namespace Zaldevo.Core.Dto
{
    /// <summary>
    /// One push subscription of a player, kept in the profile and announced to the backend.
    /// </summary>
    public class NotificationSubscription
    {
        public string Topic { get; set; }

        public string Key1 { get; set; }

        public string Key2 { get; set; }

        public string Data { get; set; }

        public int TTL { get; set; }
    }
}
