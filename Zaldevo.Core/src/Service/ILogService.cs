/*
 * Contract for recording errors and named events, and for tagging later entries with the signed-in
 * user.
 */
using System;
using System.Collections.Generic;

namespace Zaldevo.Core.Service
{
    public interface ILogService
    {
        void Error(Exception ex);

        void LogEvent(string name, IDictionary<string, string> properties);

        void LogEvent(string name, string key, string value);

        void SetUserId(string secureId, string userName);
    }
}
