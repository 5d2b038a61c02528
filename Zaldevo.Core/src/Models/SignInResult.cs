using Zaldevo.Core.Dto;

namespace Zaldevo.Core.Models
{
    /// <summary>
    /// Outcome of a sign-in: on failure Message carries the backend's text.
    /// </summary>
    public class SignInResult
    {
        public bool IsSuccessful { get; set; }

        public string Message { get; set; }

        public PlayerInfo PlayerInfo { get; set; }

        public static SignInResult Success(PlayerInfo playerInfo)
        {
            return new SignInResult { IsSuccessful = true, PlayerInfo = playerInfo };
        }

        public static SignInResult Failed(string message)
        {
            return new SignInResult { IsSuccessful = false, Message = message };
        }
    }
}
