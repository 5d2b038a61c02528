using MvvmCross.Plugin.Messenger;

namespace Zaldevo.Core.Service
{
    /// <summary>
    /// Published when the primary account or the account list changed.
    /// </summary>
    public class UserAccountUpdatedMessage : MvxMessage
    {
        public UserAccountUpdatedMessage(object sender) : base(sender)
        {
        }
    }
}
