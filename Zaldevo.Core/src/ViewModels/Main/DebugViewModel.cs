/*
 * Backs a diagnostics screen. When its command runs, it collects the app's identifiers and the
 * session's state into heading/value rows and then signals the view through an interaction.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Zaldevo.Core.Configuration;
using Zaldevo.Core.Service;

namespace Zaldevo.Core.ViewModels.Main
{
    /// <summary>
    /// Diagnostics screen: the app's identity and the session's state as a list of rows.
    /// </summary>
    public class DebugViewModel : BaseViewModel
    {
        private readonly IPropertyReader _propertyReader;
        private readonly MvxInteraction _messageInteraction = new MvxInteraction();

        public DebugViewModel(IPropertyReader propertyReader)
        {
            _propertyReader = propertyReader;
            CreateActivityCommand = new MvxAsyncCommand(OnCreateActivity);
        }

        public List<DebugData> Data { get; private set; } = new List<DebugData>();

        /// <summary>
        /// Raised once Data holds the rows.
        /// </summary>
        public IMvxInteraction MessageInteraction => _messageInteraction;

        public IMvxAsyncCommand CreateActivityCommand { get; private set; }

        private Task OnCreateActivity()
        {
            // Data is replaced rather than filled and raises no property change, so the view
            // learns of the new rows only through MessageInteraction, which is raised afterwards.
            Data = new List<DebugData>
            {
                Row("App id", _propertyReader.GetAppId()),
                Row("App version", _propertyReader.GetAppVersion()),
                Row("Bundle version", _propertyReader.GetBundleVersion()),
                Row("Secure id", AppSession.SecureId),
                Row("Signed in", AppSession.IsAuthenticated.ToString()),
                Row("Service status", AppSession.ServiceStatus.ToString()),
                Row("Api started", AppSession.ApiStarted.ToString()),
                Row("Hub URL", AppSession.Data?.HubUrl)
            };
            _messageInteraction.Raise();
            // All the work is synchronous, so the command completes at once.
            return Task.CompletedTask;
        }

        private static DebugData Row(string heading, string value)
        {
            // A null value shows as an empty subheading, as Hub URL does when AppSession.Data is
            // null.
            return new DebugData { Heading = heading, SubHeading = value ?? string.Empty };
        }
    }
}
