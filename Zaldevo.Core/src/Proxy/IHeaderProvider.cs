using System.Collections.Generic;

namespace Zaldevo.Core.Proxy
{
    /// <summary>
    /// Headers added to every proxy call.
    /// </summary>
    public interface IHeaderProvider
    {
        IDictionary<string, string> GetHeaders();
    }
}
