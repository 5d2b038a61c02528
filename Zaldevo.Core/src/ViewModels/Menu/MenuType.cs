namespace Zaldevo.Core.ViewModels.Menu
{
    /// <summary>
    /// Kind of menu entry; only Item entries are listed, the others shape the items after them.
    /// </summary>
    public enum MenuType
    {
        Item,
        Separator
    }
}
