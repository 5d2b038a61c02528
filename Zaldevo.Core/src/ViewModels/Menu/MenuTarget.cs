namespace Zaldevo.Core.ViewModels.Menu
{
    /// <summary>
    /// Which sign-in state a menu entry is shown in.
    /// </summary>
    public enum MenuTarget
    {
        Authenticated,
        NotAuthorized,
        Both
    }
}
