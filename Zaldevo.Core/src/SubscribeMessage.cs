/*
 * Messenger message with no payload besides a new Guid for each instance.
 */
using System;
using MvvmCross.Plugin.Messenger;

namespace Zaldevo.Core
{
    public class SubscribeMessage : MvxMessage
    {
        public SubscribeMessage(object sender) : base(sender)
        {
            Identifier = Guid.NewGuid();
        }

        public Guid Identifier { get; set; }
    }
}
