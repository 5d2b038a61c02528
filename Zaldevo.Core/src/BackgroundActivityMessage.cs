/*
 * Messenger message that reports background activity. Each instance gets a new Guid and defaults
 * to a progress message with a clear mask. The sender sets the network and active flags, the text
 * and an optional follow-up action.
 */
using System;
using MvvmCross.Plugin.Messenger;

namespace Zaldevo.Core
{
    public class BackgroundActivityMessage : MvxMessage
    {
        public BackgroundActivityMessage(object sender) : base(sender)
        {
            Identifier = Guid.NewGuid();
            MaskType = MaskType.Clear;
            MessageType = MessageType.Progress;
        }

        public bool IsNetwork { get; set; }
        public bool IsActive { get; set; }

        public Guid Identifier { get; set; }
        public string Message { get; set; }
        public MessageType MessageType { get; set; }
        public MaskType MaskType { get; set; }
        public Action AfterAction { get; set; }
    }
}
