using MvvmCross.Plugin.Messenger;

namespace Zaldevo.Core.Service
{
    /// <summary>
    /// Published once the player is signed out.
    /// </summary>
    public class UserSignOutMessage : MvxMessage
    {
        public UserSignOutMessage(object sender) : base(sender)
        {
        }
    }
}
