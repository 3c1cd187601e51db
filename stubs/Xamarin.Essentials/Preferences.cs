// Stand-in for Xamarin.Essentials.Preferences (the served package throws off a device): the app's
// preferences, kept as "key<TAB>value" lines in a file under LocalApplicationData, so they survive a restart.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object gate = new object();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "preferences.txt");

        static Dictionary<string, string> Load() =>
            File.Exists(FilePath)
                ? File.ReadAllLines(FilePath).Select(l => l.Split(new[] { '\t' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1].Replace("\\n", "\n"))
                : new Dictionary<string, string>();

        static string Read(string key)
        {
            lock (gate)
                return Load().TryGetValue(key, out var value) ? value : null;
        }

        static void Write(string key, string value)
        {
            lock (gate)
            {
                var values = Load();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllLines(FilePath, values.Select(p => p.Key + "\t" + p.Value.Replace("\n", "\\n")));
            }
        }

        public static bool ContainsKey(string key) => Read(key) != null;

        public static string Get(string key, string defaultValue) => Read(key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue) => bool.TryParse(Read(key), out var value) ? value : defaultValue;

        public static int Get(string key, int defaultValue) => int.TryParse(Read(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        public static void Set(string key, string value) => Write(key, value);

        /// <summary>
        /// Stored as the text "True" or "False" and parsed back, where Xamarin.Essentials keeps a
        /// native boolean.
        /// </summary>
        public static void Set(string key, bool value) => Write(key, value.ToString());

        public static void Set(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));
    }
}
