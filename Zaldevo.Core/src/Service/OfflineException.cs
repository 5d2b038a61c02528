using System;

namespace Zaldevo.Core.Service
{
    /// <summary>
    /// The backend could not be reached.
    /// </summary>
    public class OfflineException : Exception
    {
        public OfflineException(string message = null, Exception innerException = null)
            : base(message ?? "The backend cannot be reached.", innerException)
        {
        }
    }
}
