using MvvmCross.Plugin.Messenger;

namespace Zaldevo.Core.Service
{
    /// <summary>
    /// Published when the player info held in the session changed.
    /// </summary>
    public class UserInfoUpdatedMessage : MvxMessage
    {
        public UserInfoUpdatedMessage(object sender) : base(sender)
        {
        }
    }
}
