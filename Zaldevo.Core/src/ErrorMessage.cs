/*
 * Messenger message that carries error text, tagged with a new Guid for each instance.
 */
using System;
using MvvmCross.Plugin.Messenger;

namespace Zaldevo.Core
{
    public class ErrorMessage : MvxMessage
    {
        public ErrorMessage(object sender, string msg) : base(sender)
        {
            Identifier = Guid.NewGuid();
            Message = msg;
        }

        public Guid Identifier { get; set; }

        public string Message { get; set; }
    }
}
