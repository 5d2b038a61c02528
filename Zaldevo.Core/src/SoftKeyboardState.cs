namespace Zaldevo.Core
{
    /// <summary>
    /// Soft keyboard state carried by SoftKeyboardMessage.
    /// </summary>
    public enum SoftKeyboardState
    {
        Show,
        Hide
    }
}
