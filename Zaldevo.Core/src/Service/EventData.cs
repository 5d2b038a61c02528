/*
 * Named event carrying its payload as a JObject and as JSON text.
 */
using System;

namespace Zaldevo.Core.Service
{
    using Newtonsoft.Json.Linq;

    public class EventData
    {
        public String Name { get; set; }

        public JObject Data { get; set; }

        public string JsonData { get; set; }
    }
}
