namespace Zaldevo.Core.ViewModels.Menu
{
    /// <summary>
    /// What choosing a menu entry does.
    /// </summary>
    public enum MenuActionType
    {
        BrowserNavigate,
        Messages,
        Settings,
        SignOut,
        InfoPhone,
        Diagnostic
    }
}
