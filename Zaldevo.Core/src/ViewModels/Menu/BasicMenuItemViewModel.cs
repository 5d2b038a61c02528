using MvvmCross.ViewModels;

namespace Zaldevo.Core.ViewModels.Menu
{
    /// <summary>
    /// A menu entry as MenuHelper.ExecuteMenu runs it: what it does, where it goes, and how it
    /// is shown.
    /// </summary>
    public class BasicMenuItemViewModel : MvxNotifyPropertyChanged
    {
        public MenuActionType MenuActionType { get; set; }

        public string Url { get; set; }

        public string Title { get; set; }

        public string Icon { get; set; }
    }
}
