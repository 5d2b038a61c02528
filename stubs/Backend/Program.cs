// Stand-in for the operator's web backend: command-line entry point.
namespace Backend
{
    public static class Program
    {
        /// <summary>
        /// Serves on 127.0.0.1 at the port from appsettings.json ("Port", 5080 by default) or --port N.
        /// </summary>
        public static void Main(string[] args)
        {
            BackendHost.Build(args, null, null, false).Run();
        }
    }
}
