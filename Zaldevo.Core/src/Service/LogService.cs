/*
 * Formats errors and events into MvvmCross log lines prefixed with the user set by SetUserId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Logging;

namespace Zaldevo.Core.Service
{
    /// <summary>
    /// Writes errors and app events to the MvvmCross log, tagged with the current user.
    /// </summary>
    public class LogService : ILogService
    {
        private readonly IMvxLog _log;
        /// <summary>
        /// Shown as - until SetUserId is called, and as userName/secureId afterwards.
        /// </summary>
        private string _user = "-";

        public LogService(IMvxLog log)
        {
            _log = log;
        }

        public void Error(Exception ex)
        {
            _log.Error(ex, $"[{_user}] {ex?.Message}");
        }

        public void LogEvent(string name, IDictionary<string, string> properties)
        {
            // Null properties log only the name; with properties a=1 and b=2 the line reads "[-]
            // Opened a=1, b=2" before any user is set.
            var text = properties == null ? string.Empty : string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            _log.Info($"[{_user}] {name} {text}");
        }

        public void LogEvent(string name, string key, string value)
        {
            // The key must not be null, because Dictionary rejects null keys.
            LogEvent(name, new Dictionary<string, string> { { key, value } });
        }

        public void SetUserId(string secureId, string userName)
        {
            _user = $"{userName}/{secureId}";
            _log.Info($"user {_user}");
        }
    }
}
