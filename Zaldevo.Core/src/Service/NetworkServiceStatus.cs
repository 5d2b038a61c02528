/*
 * Network status values. Unknown is zero, so it is the value of any unset status field.
 */
namespace Zaldevo.Core.Service
{
    /// <summary>
    /// network status
    /// </summary>
    public enum NetworkServiceStatus
    {
        Unknown = 0x00,
        Available = 0x01,
        Outage = 0x02,
        Offline = 0x03,
        Normal = 0x04,
        Error = 0x05,
        TimedOut = 0x06,
        Blocked = 0x07
    }
}
