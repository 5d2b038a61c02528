namespace Zaldevo.Core.Service
{
    /// <summary>
    /// Phone features of the platform.
    /// </summary>
    public interface IPhoneApi
    {
        /// <summary>
        /// Opens the dialer with the number of a tel: URI.
        /// </summary>
        void Call(string number);
    }
}
