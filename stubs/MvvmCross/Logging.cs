// Stand-in for MvvmCross Logging: IMvxLog, its level-named extension methods and a console log.
using System;

namespace MvvmCross.Logging
{
    public enum MvxLogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public interface IMvxLog
    {
        bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters);
        bool IsLogLevelEnabled(MvxLogLevel logLevel);
    }

    /// <summary>
    /// Only Trace, Info, Warn and Error have helpers here, while the MvvmCross log extensions also
    /// cover Debug and Fatal.
    /// </summary>
    public static class MvxLogExtensions
    {
        public static void Trace(this IMvxLog log, string message) => log.Log(MvxLogLevel.Trace, () => message);
        public static void Trace(this IMvxLog log, string message, params object[] args) => log.Log(MvxLogLevel.Trace, () => message, null, args);
        public static void Info(this IMvxLog log, string message) => log.Log(MvxLogLevel.Info, () => message);
        public static void Info(this IMvxLog log, string message, params object[] args) => log.Log(MvxLogLevel.Info, () => message, null, args);
        public static void Warn(this IMvxLog log, string message) => log.Log(MvxLogLevel.Warn, () => message);
        public static void Warn(this IMvxLog log, string message, params object[] args) => log.Log(MvxLogLevel.Warn, () => message, null, args);
        public static void Error(this IMvxLog log, string message) => log.Log(MvxLogLevel.Error, () => message);
        public static void Error(this IMvxLog log, string message, params object[] args) => log.Log(MvxLogLevel.Error, () => message, null, args);
        public static void Error(this IMvxLog log, Exception exception, string message, params object[] args) => log.Log(MvxLogLevel.Error, () => message, exception, args);
    }

    /// <summary>
    /// Writes "[Level] name: message" lines (and any exception) to the console.
    /// </summary>
    public class MvxConsoleLog : IMvxLog
    {
        private static readonly object _lock = new object();
        private readonly string _name;

        public MvxConsoleLog(string name = null)
        {
            _name = name;
        }

        public MvxLogLevel MinimumLevel { get; set; } = MvxLogLevel.Trace;

        public bool IsLogLevelEnabled(MvxLogLevel logLevel) => logLevel >= MinimumLevel;

        public bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
        {
            if (!IsLogLevelEnabled(logLevel) || messageFunc == null)
                return false;
            var message = messageFunc();
            if (formatParameters != null && formatParameters.Length > 0)
            {
                try
                {
                    message = string.Format(message, formatParameters);
                }
                catch (FormatException)
                {
                    message = message + " " + string.Join(" ", formatParameters);
                }
            }
            var prefix = _name == null ? "" : _name + ": ";
            lock (_lock)
            {
                Console.WriteLine("[" + logLevel + "] " + prefix + message + (exception == null ? "" : Environment.NewLine + exception));
            }
            return true;
        }
    }
}
