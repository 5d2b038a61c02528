/*
 * Messenger message that asks for a user panel visibility change, tagged with a new Guid per
 * instance.
 */
using System;
using MvvmCross.Plugin.Messenger;

namespace Zaldevo.Core
{
    public class ChangeUserPanelVisibilityMessage : MvxMessage
    {
        public ChangeUserPanelVisibilityMessage(object sender) : base(sender)
        {
            Identifier = Guid.NewGuid();
        }

        public Guid Identifier { get; set; }

        public bool IsVisible { get; set; }
    }
}
