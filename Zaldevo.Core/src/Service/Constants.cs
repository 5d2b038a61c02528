namespace Zaldevo.Core.Service
{
    /// <summary>
    /// Values shared by the core and the platform.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Notification channel the app posts its notifications to.
        /// </summary>
        public const string CHANNEL_ID = "zaldevo_notifications";
    }
}
