/*
 * Keeps a string map as one JSON file, encrypted with Windows DPAPI for the current user. Every
 * Get and Set reloads and decrypts the whole file, and Set writes it back, all under one lock so
 * calls within this process don't interleave.
 */
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace GlassHopper.Helpers
{
    /// <summary>
    /// What sign-in keeps between sessions, encrypted for the current user in the local application data folder.
    /// </summary>
    public static class SecureStorage
    {
        private static readonly string _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GlassHopper", "storage.dat");
        private static readonly object _lock = new object();

        private static Dictionary<string, string> Load()
        {
            try
            {
                // Any failure gives an empty map: a missing file, data that won't decrypt for this
                // user, or bad JSON. The next Set then overwrites the file.
                var json = Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(_path), null, DataProtectionScope.CurrentUser));
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();
            }
            catch (Exception)
            {
                return new Dictionary<string, string>();
            }
        }

        private static void Save(Dictionary<string, string> values)
        {
            // The folder is created on first save because it may not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(values));
            File.WriteAllBytes(_path, ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser));
        }

        public static string Get(string key)
        {
            lock (_lock)
            {
                // Gives null for a missing key, and also when the file is missing or unreadable.
                return Load().TryGetValue(key, out var value) ? value : null;
            }
        }

        public static void Set(string key, string value)
        {
            lock (_lock)
            {
                var values = Load();
                // A null value deletes the key rather than storing null; the whole map is then
                // rewritten.
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Save(values);
            }
        }

        public static void Clear()
        {
            lock (_lock)
            {
                // Deletes every stored key at once; later Get calls return null until a Set writes
                // a new file.
                if (File.Exists(_path))
                    File.Delete(_path);
            }
        }
    }
}
