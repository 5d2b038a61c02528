using MvvmCross.Plugin.Messenger;

namespace Zaldevo.Core.Service
{
    /// <summary>
    /// Published when the backend ended a session the app still held; Message is the text to show.
    /// </summary>
    public class UserSignOutRequestedMessage : MvxMessage
    {
        public UserSignOutRequestedMessage(object sender, string message) : base(sender)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
