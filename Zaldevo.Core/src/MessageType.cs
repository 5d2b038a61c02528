namespace Zaldevo.Core
{
    /// <summary>
    /// Kind of busy indicator a BackgroundActivityMessage asks for.
    /// </summary>
    public enum MessageType
    {
        Progress
    }
}
