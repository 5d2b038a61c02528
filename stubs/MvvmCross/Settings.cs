// Stand-in for Cheesebaron.MvxPlugins.Settings: ISettings kept as settings.json in a folder the host sets.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cheesebaron.MvxPlugins.Settings
{
    /// <summary>
    /// Only reading and writing are declared. The plugin's ISettings also has members to check for,
    /// delete and clear keys, and keeps values in the platform's preferences rather than in a file.
    /// </summary>
    public interface ISettings
    {
        T GetValue<T>(string key, T defaultValue = default, bool roaming = false);
        bool AddOrUpdateValue<T>(string key, T value = default, bool roaming = false);
    }

    /// <summary>
    /// Reads and writes one JSON object file under a lock; roaming is ignored.
    /// </summary>
    public class FileSettings : ISettings
    {
        private static readonly object _lock = new object();
        private readonly string _path;

        public FileSettings(string folder)
        {
            Directory.CreateDirectory(folder);
            _path = Path.Combine(folder, "settings.json");
        }

        public T GetValue<T>(string key, T defaultValue = default, bool roaming = false)
        {
            lock (_lock)
            {
                var token = Load()[key];
                if (token == null)
                    return defaultValue;
                try
                {
                    return token.ToObject<T>();
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }
        }

        /// <summary>
        /// Returns true when the stored value changed.
        /// </summary>
        public bool AddOrUpdateValue<T>(string key, T value = default, bool roaming = false)
        {
            lock (_lock)
            {
                var values = Load();
                var token = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                if (JToken.DeepEquals(values[key], token))
                    return false;
                values[key] = token;
                var temp = _path + ".tmp";
                File.WriteAllText(temp, values.ToString(Formatting.Indented));
                File.Move(temp, _path, true);
                return true;
            }
        }

        private JObject Load()
        {
            return File.Exists(_path) ? JObject.Parse(File.ReadAllText(_path)) : new JObject();
        }
    }
}
