/*
 * A message with no payload beyond its sender; the new count is left in
 * AppSession.Data.NotificationCount for listeners to read.
 */
using MvvmCross.Plugin.Messenger;

namespace Zaldevo.Core.Service
{
    /// <summary>
    /// Published when AppSession.Data.NotificationCount changed.
    /// </summary>
    public class NotificationCountChangedMessage : MvxMessage
    {
        public NotificationCountChangedMessage(object sender) : base(sender)
        {
        }
    }
}
