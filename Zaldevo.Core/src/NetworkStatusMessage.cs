/*
 * Messenger message that carries a network service status and an optional URL. The URL defaults to
 * null. Each instance is tagged with a new Guid.
 */
using System;
using MvvmCross.Plugin.Messenger;
using Zaldevo.Core.Service;

namespace Zaldevo.Core
{
    public class NetworkStatusMessage : MvxMessage
    {
        public NetworkStatusMessage(object sender, NetworkServiceStatus status, string url = null) : base(sender)
        {
            Identifier = Guid.NewGuid();
            Status = status;
            Url = url;
        }

        public Guid Identifier { get; set; }

        public NetworkServiceStatus Status { get; set; }

        public string Url { get; set; }
    }
}
