namespace Zaldevo.Core.ViewModels.Main
{
    /// <summary>
    /// What LoginModel asks the login view to show when it raises MessageInteraction.
    /// </summary>
    public enum LoginViewInteractType
    {
        StartLoginProgerss,
        StopLoginProgerss,
        LoginError
    }
}
