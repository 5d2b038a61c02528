/*
 * Messenger message that carries a URL, set by the constructor, from a sender.
 */
using MvvmCross.Plugin.Messenger;

namespace Zaldevo.Core
{
    public class ChangeUrlMessage : MvxMessage
    {
        public ChangeUrlMessage(string url, object sender) : base(sender)
        {
            Url = url;
        }

        public string Url { get; set; }
    }
}
