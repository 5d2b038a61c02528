using System;
using System.IO;
using System.Linq;
using Android.Runtime;
using Backend;
using Microsoft.AspNetCore.Builder;
using Xunit;
using Zaldevo.Core.Service;

namespace Zaldevo.Tests
{
    /// <summary>
    /// Each test gets a fresh backend stand-in on the manifest's port and the app booted on the
    /// device stand-in, and acts on it with the device console's commands.
    /// </summary>
    [Collection("App")]
    public abstract class Phone : IDisposable
    {
        protected readonly WebApplication Backend;
        protected readonly string DataFolder = Directory.CreateTempSubdirectory("zaldevo-phone-").FullName;

        protected Phone()
        {
            Backend = BackendHost.Start(5080, DataFile);
            Boot();
        }

        /// <summary>
        /// The backend's data file; null = stubs/Backend/data.json.
        /// </summary>
        protected virtual string DataFile => null;

        /// <summary>
        /// Starts the app as a new process would: static session state gone, the data folder kept.
        /// </summary>
        protected void Boot()
        {
            AndroidDevice.Stop();
            AppSession.Data = new AppSessionData();
            AppSession.IsAuthenticated = false;
            AppSession.ApiStarted = false;
            AppSession.IsRestored = false;
            AppSession.SubscribeLater = false;
            AppSession.IsAccountVisible = true;
            AndroidDevice.Boot(typeof(Zaldevo.Droid.Setup).Assembly, DataFolder);
            Assert.True(AndroidDevice.WaitIdle());
        }

        /// <summary>
        /// Runs console commands, one a line, and returns the screen after the last.
        /// </summary>
        protected string Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                Zaldevo.Device.Program.Run(command);
                AndroidDevice.WaitIdle();
            }
            return AndroidDevice.DumpScreen();
        }

        protected string Screen => AndroidDevice.DumpScreen();

        /// <summary>
        /// Polls the screen for text, as WaitIdle can return before work off the main thread ends.
        /// </summary>
        protected string Wait(string text)
        {
            for (var i = 0; i < 100 && !Screen.Contains(text); i++)
                System.Threading.Thread.Sleep(50);
            return Screen;
        }

        protected string Url => AndroidDevice.WebView?.Url;

        protected string Scripts => string.Join("\n", AndroidDevice.WebView?.SentJavaScript ?? Enumerable.Empty<string>());

        protected string SignIn(string user = "alice", string password = "secret")
        {
            return Do("tap Sign in", "type username " + user, "type password " + password, "tap btn_login");
        }

        public void Dispose()
        {
            AndroidDevice.Stop();
            Backend.StopAsync().GetAwaiter().GetResult();
            Directory.Delete(DataFolder, true);
        }
    }
}
