using System;

namespace Zaldevo.Core.Service
{
    /// <summary>
    /// The backend is in outage; Url is the outage page to show instead.
    /// </summary>
    public class OutageException : Exception
    {
        public OutageException(string url) : base("The backend is in outage.")
        {
            Url = url;
        }

        public string Url { get; }
    }
}
