/*
 * Builds the standard headers for every proxy call: a JSON accept header plus the app id and
 * bundle version read from configuration.
 */
using System.Collections.Generic;
using Zaldevo.Core.Configuration;

namespace Zaldevo.Core.Proxy
{
    /// <summary>
    /// Asks for JSON and names the app and its build.
    /// </summary>
    public class DefaultHeaderProvider : IHeaderProvider
    {
        private readonly IPropertyReader _propertyReader;

        public DefaultHeaderProvider(IPropertyReader propertyReader)
        {
            _propertyReader = propertyReader;
        }

        public IDictionary<string, string> GetHeaders()
        {
            // Builds a new dictionary on each call; a missing id or version is sent as an empty
            // header rather than left out.
            return new Dictionary<string, string>
            {
                { "Accept", "application/json" },
                { "X-App-Id", _propertyReader.GetAppId() ?? string.Empty },
                { "X-App-Build", _propertyReader.GetBundleVersion() ?? string.Empty }
            };
        }
    }
}
