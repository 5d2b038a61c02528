using MvvmCross.Plugin.Messenger;

namespace Zaldevo.Core.Service
{
    /// <summary>
    /// Published when the balance visibility flag is flipped.
    /// </summary>
    public class ToggleAccountVisibilityMessage : MvxMessage
    {
        public ToggleAccountVisibilityMessage(object sender, bool isVisible) : base(sender)
        {
            IsVisible = isVisible;
        }

        public bool IsVisible { get; private set; }
    }
}
