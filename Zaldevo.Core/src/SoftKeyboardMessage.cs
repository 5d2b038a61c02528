/*
 * Messenger message that reports soft keyboard height and state. Both are fixed by the constructor
 * and read-only afterwards.
 */
using MvvmCross.Plugin.Messenger;

namespace Zaldevo.Core
{
    public class SoftKeyboardMessage : MvxMessage
    {
        public SoftKeyboardMessage(int height, SoftKeyboardState state, object sender) : base(sender)
        {
            Height = height;
            State = state;
        }

        public int Height { get; private set; }

        public SoftKeyboardState State { get; private set; }
    }
}
