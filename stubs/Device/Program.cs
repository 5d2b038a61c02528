// Stand-in for the phone's host: it gives the app its data folder, creates the app's
// Application, starts its launcher activity, then takes one command a line from standard input
// and prints what the screen shows after each.
using System;
using System.IO;
using System.Linq;
using Android.Runtime;

namespace Zaldevo.Device
{
    /// <summary>
    /// Takes the data folder from "--data &lt;path&gt;", or else uses a folder under the system
    /// temp path, then boots AndroidDevice with the assembly that holds Zaldevo.Droid.Setup, waits
    /// until it is idle and prints the screen. After that, each line read from standard input goes
    /// to Run, except blank lines and lines starting with "#". The loop ends on "quit" or at the
    /// end of input. After each command the device is waited on and the screen is printed again,
    /// and an exception prints "! message" and the loop goes on. Run splits the line on spaces,
    /// takes everything after the first space as the command's text, and prints Help for any
    /// command it does not know.
    /// </summary>
    public static class Program
    {
        private const string Help =
            "commands: screen | tap <id or text> | item <listId> <group> [<child>] | nav <itemId> | type <id> <text> | back | " +
            "drawer left|right | page <method> <json> | link <url> | fullscreen on|off | push key=value ... | push-notification <title>|<body> | " +
            "notification <n> | token <value> | rotate | keyboard show|hide <height> | pick <file> | quit";

        public static int Main(string[] args)
        {
            var data = args.Length > 1 && args[0] == "--data" ? args[1] : Path.Combine(Path.GetTempPath(), "zaldevo-device");
            AndroidDevice.Boot(typeof(Zaldevo.Droid.Setup).Assembly, data);
            AndroidDevice.WaitIdle();
            Console.WriteLine(AndroidDevice.DumpScreen());

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line == "quit")
                    break;
                try
                {
                    Run(line);
                    AndroidDevice.WaitIdle();
                    Console.WriteLine(AndroidDevice.DumpScreen());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("! " + ex.Message);
                }
            }
            AndroidDevice.Stop();
            return 0;
        }

        /// <summary>
        /// Carries out one console command on the device.
        /// </summary>
        public static void Run(string line)
        {
            var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var rest = parts.Length > 1 ? line.Substring(line.IndexOf(' ') + 1) : string.Empty;
            switch (parts[0])
            {
                case "screen":
                    break;
                case "tap":
                case "nav":
                    AndroidDevice.Tap(rest);
                    break;
                case "item":
                    AndroidDevice.ClickListItem(parts[1], int.Parse(parts[2]), parts.Length > 3 ? int.Parse(parts[3]) : (int?)null);
                    break;
                case "type":
                    AndroidDevice.TypeText(parts[1], rest.Substring(parts[1].Length).TrimStart());
                    break;
                case "back":
                    AndroidDevice.Back();
                    break;
                case "drawer":
                    AndroidDevice.SetDrawer(parts[1], true);
                    break;
                case "page":
                    Console.WriteLine(AndroidDevice.CallJavascriptInterface("JSInterface", parts[1], rest.Substring(parts[1].Length).TrimStart()));
                    break;
                case "link":
                    AndroidDevice.WebView.ClickLink(new Uri(new Uri(AndroidDevice.WebView.Url), rest).ToString());
                    break;
                case "fullscreen":
                    AndroidDevice.WebView.SetVideoFullScreen(parts[1] == "on");
                    break;
                case "push":
                    AndroidDevice.DeliverPush(parts.Skip(1).Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : string.Empty));
                    break;
                case "push-notification":
                    var texts = rest.Split('|', 2);
                    AndroidDevice.DeliverPush(new System.Collections.Generic.Dictionary<string, string>(), texts[0], texts.Length > 1 ? texts[1] : string.Empty);
                    break;
                case "notification":
                    AndroidDevice.OpenNotification(int.Parse(parts[1]));
                    break;
                case "token":
                    AndroidDevice.DeliverNewToken(parts[1]);
                    break;
                case "rotate":
                    AndroidDevice.Rotate();
                    break;
                case "keyboard":
                    AndroidDevice.SetKeyboard(parts[1] == "show", parts.Length > 2 ? int.Parse(parts[2]) : AndroidDevice.KeyboardHeight);
                    break;
                case "pick":
                    AndroidDevice.PickFile(rest);
                    break;
                default:
                    Console.WriteLine(Help);
                    break;
            }
        }
    }
}
