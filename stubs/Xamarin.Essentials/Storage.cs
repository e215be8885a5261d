// Stand-in for Xamarin.Essentials FileSystem, Preferences and SecureStorage, written from the app's calls.
// The app data folder is $HANDOVER_DATA if set, else LocalApplicationData/Handover (created if missing);
// the cache folder is its "cache" subfolder. Preferences live in preferences.json and SecureStorage in
// securestorage.json there (plain JSON, owner-only on Unix), so values survive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("HANDOVER_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Handover");
                return Directory.CreateDirectory(dir).FullName;
            }
        }

        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(AppDataDirectory, "cache")).FullName;
    }

    /// <summary>A string dictionary kept in one JSON file in the app data folder, read and written on every call.</summary>
    internal sealed class JsonStore
    {
        readonly string fileName;
        readonly object gate = new object();
        internal JsonStore(string fileName) { this.fileName = fileName; }

        string FilePath => Path.Combine(FileSystem.AppDataDirectory, fileName);

        internal T Use<T>(Func<Dictionary<string, string>, (T result, bool changed)> action)
        {
            lock (gate)
            {
                var path = FilePath;
                var values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
                var (result, changed) = action(values);
                if (changed)
                {
                    File.WriteAllText(path, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
                    if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
                }
                return result;
            }
        }
    }

    public static class Preferences
    {
        static readonly JsonStore store = new JsonStore("preferences.json");

        public static bool ContainsKey(string key) => store.Use(v => (v.ContainsKey(key), false));
        /// <summary>
        /// Only string values are handled in this stub; the Essentials Preferences also has Get and
        /// Set overloads for other value types and for a named shared container.
        /// </summary>
        public static string Get(string key, string defaultValue) => store.Use(v => (v.TryGetValue(key, out var s) ? s : defaultValue, false));
        public static void Set(string key, string value) => store.Use(v => { if (value == null) v.Remove(key); else v[key] = value; return (0, true); });
        public static void Remove(string key) => store.Use(v => (0, v.Remove(key)));
        public static void Clear() => store.Use(v => { v.Clear(); return (0, true); });
    }

    public static class SecureStorage
    {
        static readonly JsonStore store = new JsonStore("securestorage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(store.Use(v => (v.TryGetValue(key, out var s) ? s : null, false)));

        public static Task SetAsync(string key, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            store.Use(v => { v[key] = value; return (0, true); });
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => store.Use(v => { var had = v.Remove(key); return (had, had); });
        public static void RemoveAll() => store.Use(v => { v.Clear(); return (0, true); });
    }
}
