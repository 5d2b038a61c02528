using MvvmCross.Plugin.Messenger;

namespace Zaldevo.Core.Service
{
    /// <summary>
    /// Asks the page to show or hide its messages.
    /// </summary>
    public class ToggleNotificationMessage : MvxMessage
    {
        public ToggleNotificationMessage(object sender) : base(sender)
        {
        }
    }
}
