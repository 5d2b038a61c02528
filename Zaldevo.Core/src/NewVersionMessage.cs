/*
 * Messenger message that carries a URL given to its constructor by the sender.
 */
using MvvmCross.Plugin.Messenger;

namespace Zaldevo.Core
{
    public class NewVersionMessage : MvxMessage
    {
        public NewVersionMessage(string url, object sender) : base(sender)
        {
            Url = url;
        }

        public string Url { get; set; }
    }
}
