// Stand-in for Microsoft.Maui.Storage (MAUI Essentials is not served here): FileSystem folders under one data folder
// (environment variable LORVEVO_DATA_DIR, default <local app data>/Lorvevo/data), and Preferences kept as JSON files
// in the app-data folder (preferences.json, or <sharedName>.json).
using System.Globalization;
using System.Text.Json;

namespace Microsoft.Maui.Storage
{
    public static class FileSystem
    {
        static string _root;

        /// <summary>The one data folder of the stand-in device (settable by a host or test before first use).</summary>
        public static string DataRoot
        {
            get => _root ??= Environment.GetEnvironmentVariable("LORVEVO_DATA_DIR") is { Length: > 0 } d ? d
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Lorvevo", "data");
            set => _root = value;
        }

        static string Dir(string name) => Directory.CreateDirectory(Path.Combine(DataRoot, name)).FullName;
        public static string AppDataDirectory => Dir("AppData");
        public static string CacheDirectory => Dir("Cache");

        /// <summary>Files shipped with the app: looked up beside the app's assemblies (and under Resources/Raw).</summary>
        static string PackagePath(string filename)
        {
            var base_ = AppContext.BaseDirectory;
            return new[] { Path.Combine(base_, filename), Path.Combine(base_, "Resources", "Raw", filename) }.FirstOrDefault(File.Exists);
        }
        public static Task<Stream> OpenAppPackageFileAsync(string filename) =>
            PackagePath(filename) is { } p ? Task.FromResult<Stream>(File.OpenRead(p)) : Task.FromException<Stream>(new FileNotFoundException(filename));
        public static Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(PackagePath(filename) != null);
    }

    public interface IPreferences
    {
        bool ContainsKey(string key, string sharedName = null);
        void Remove(string key, string sharedName = null);
        void Clear(string sharedName = null);
        void Set<T>(string key, T value, string sharedName = null);
        T Get<T>(string key, T defaultValue, string sharedName = null);
    }

    public static class Preferences
    {
        public static IPreferences Default { get; } = new FilePreferences();
        public static bool ContainsKey(string key, string sharedName = null) => Default.ContainsKey(key, sharedName);
        public static void Remove(string key, string sharedName = null) => Default.Remove(key, sharedName);
        public static void Clear(string sharedName = null) => Default.Clear(sharedName);
        public static string Get(string key, string defaultValue, string sharedName = null) => Default.Get(key, defaultValue, sharedName);
        public static bool Get(string key, bool defaultValue, string sharedName = null) => Default.Get(key, defaultValue, sharedName);
        public static int Get(string key, int defaultValue, string sharedName = null) => Default.Get(key, defaultValue, sharedName);
        public static long Get(string key, long defaultValue, string sharedName = null) => Default.Get(key, defaultValue, sharedName);
        public static double Get(string key, double defaultValue, string sharedName = null) => Default.Get(key, defaultValue, sharedName);
        public static DateTime Get(string key, DateTime defaultValue, string sharedName = null) => Default.Get(key, defaultValue, sharedName);
        public static void Set<T>(string key, T value, string sharedName = null) => Default.Set(key, value, sharedName);
    }

    /// <summary>Preferences as text values in a JSON object per shared name, written through on every change.</summary>
    sealed class FilePreferences : IPreferences
    {
        readonly object _lock = new();
        readonly Dictionary<string, Dictionary<string, string>> _stores = new();

        /// <summary>
        /// A null or empty sharedName both map to preferences.json; any other name becomes its own
        /// file beside it.
        /// </summary>
        static string FileOf(string sharedName) => Path.Combine(FileSystem.AppDataDirectory, (string.IsNullOrEmpty(sharedName) ? "preferences" : sharedName) + ".json");

        Dictionary<string, string> Store(string sharedName)
        {
            var file = FileOf(sharedName);
            // Each file is read once and then served from memory by its full path, so edits made
            // to the JSON file by anything else after first use are not seen.
            if (_stores.TryGetValue(file, out var s)) return s;
            s = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? new() : new();
            return _stores[file] = s;
        }

        void Save(string sharedName) => File.WriteAllText(FileOf(sharedName), JsonSerializer.Serialize(Store(sharedName), new JsonSerializerOptions { WriteIndented = true }));

        public bool ContainsKey(string key, string sharedName = null) { lock (_lock) return Store(sharedName).ContainsKey(key); }
        public void Remove(string key, string sharedName = null) { lock (_lock) if (Store(sharedName).Remove(key)) Save(sharedName); }
        public void Clear(string sharedName = null) { lock (_lock) { Store(sharedName).Clear(); Save(sharedName); } }

        public void Set<T>(string key, T value, string sharedName = null)
        {
            lock (_lock)
            {
                // Unlike MAUI, which throws NotSupportedException for types it cannot store, any
                // non-null value is kept here as its invariant-culture text or ToString result.
                if (value == null) Store(sharedName).Remove(key);
                else Store(sharedName)[key] = value switch
                {
                    DateTime d => d.ToBinary().ToString(CultureInfo.InvariantCulture),
                    DateTimeOffset o => o.ToString("O", CultureInfo.InvariantCulture),
                    IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
                    _ => value.ToString()
                };
                Save(sharedName);
            }
        }

        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            string text;
            // Only the lookup holds the lock; parsing runs outside it on the text already read.
            lock (_lock) if (!Store(sharedName).TryGetValue(key, out text)) return defaultValue;
            var t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                object v = t == typeof(string) ? text
                    : t == typeof(DateTime) ? DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture))
                    : t == typeof(DateTimeOffset) ? DateTimeOffset.Parse(text, CultureInfo.InvariantCulture)
                    : t == typeof(Guid) ? Guid.Parse(text)
                    : t.IsEnum ? Enum.Parse(t, text)
                    : Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
                return (T)v;
            }
            catch (FormatException) { return defaultValue; }
        }
    }
}
