/*
 * Messenger message carrying an AppStartResult; MainViewModel publishes it once AppStart reports
 * OK during reload.
 */
using MvvmCross.Plugin.Messenger;

namespace Zaldevo.Core.Service
{
    using Zaldevo.Core.Dto;

    public class AppStartedMessage : MvxMessage
    {
        public AppStartedMessage(object sender, AppStartResult appStartResult) : base(sender)
        {
            AppStartResult = appStartResult;
        }
        public AppStartResult AppStartResult { get; private set; }
    }
}
