namespace Zaldevo.Core.Dto
{
    /// <summary>
    /// A group of player messages with its page and unread count.
    /// </summary>
    public class NotificationGroup
    {
        public string Title { get; set; }

        public string Url { get; set; }

        public int Count { get; set; }
    }
}
