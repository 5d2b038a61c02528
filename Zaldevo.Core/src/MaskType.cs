namespace Zaldevo.Core
{
    /// <summary>
    /// How a busy indicator covers the screen.
    /// </summary>
    public enum MaskType
    {
        Clear
    }
}
