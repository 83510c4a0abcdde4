// Stand-in for Xamarin.Essentials.Preferences (the served package is a reference assembly that
// throws off a device). Values are kept in a JSON file, preferences.json, under the user's local
// application data folder, so a new process reads back what an earlier one wrote.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object gate = new object();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "preferences.json");

        static Dictionary<string, string> Load()
        {
            var path = FilePath;
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        static T Read<T>(string key, T defaultValue, Func<string, T> parse)
        {
            lock (gate)
                return Load().TryGetValue(key, out var text) ? parse(text) : defaultValue;
        }

        static void Write(string key, string text)
        {
            lock (gate)
            {
                var values = Load();
                values[key] = text;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        public static string Get(string key, string defaultValue) => Read(key, defaultValue, s => s);
        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue, bool.Parse);
        public static int Get(string key, int defaultValue) => Read(key, defaultValue, s => int.Parse(s, CultureInfo.InvariantCulture));
        public static double Get(string key, double defaultValue) => Read(key, defaultValue, s => double.Parse(s, CultureInfo.InvariantCulture));
        public static DateTime Get(string key, DateTime defaultValue) => Read(key, defaultValue, s => DateTime.FromBinary(long.Parse(s, CultureInfo.InvariantCulture)));

        /// <summary>
        /// A null value is stored as JSON null and read back as null rather than the default;
        /// Essentials removes the key when it is set to null.
        /// </summary>
        public static void Set(string key, string value) => Write(key, value);
        public static void Set(string key, bool value) => Write(key, value.ToString());
        public static void Set(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, double value) => Write(key, value.ToString("R", CultureInfo.InvariantCulture));
        public static void Set(string key, DateTime value) => Write(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));
    }
}
