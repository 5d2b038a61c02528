/*
 * Messenger message that says whether the orientation is now landscape.
 */
using MvvmCross.Plugin.Messenger;

namespace Zaldevo.Core
{
    public class OrientationChangedMessage : MvxMessage
    {
        public OrientationChangedMessage(bool landscape, object sender) : base(sender)
        {
            Landscape = landscape;
        }

        public bool Landscape { get; set; }
    }
}
