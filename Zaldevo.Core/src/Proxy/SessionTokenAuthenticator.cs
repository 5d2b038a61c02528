using RestSharp;
using RestSharp.Authenticators;
using Zaldevo.Core.Service;

namespace Zaldevo.Core.Proxy
{
    /// <summary>
    /// Sends the stored session token, so a session survives a restart of the app even though
    /// the cookie container does not.
    /// </summary>
    public class SessionTokenAuthenticator : IAuthenticator
    {
        public const string HeaderName = "X-Session-Token";

        public void Authenticate(IRestClient client, IRestRequest request)
        {
            var token = AppSession.Data?.Token;
            if (!string.IsNullOrEmpty(token))
                request.AddOrUpdateParameter(HeaderName, token, ParameterType.HttpHeader);
        }
    }
}
