using MvvmCross.Plugin.Messenger;

namespace Zaldevo.Core.Service
{
    /// <summary>
    /// Published when a player is signed in; Token is the session token the start or sign-in returned.
    /// </summary>
    public class UserSignInMessage : MvxMessage
    {
        public UserSignInMessage(object sender, string token) : base(sender)
        {
            Token = token;
        }

        public string Token { get; private set; }
    }
}
