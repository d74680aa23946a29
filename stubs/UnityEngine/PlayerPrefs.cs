// Stand-in for the Unity engine's UnityEngine.PlayerPrefs: typed key/value pairs kept in a text file in Engine.PersistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine {
    public static class PlayerPrefs {
        const string FileName = "playerprefs.txt";

        // Each value is an int or a string; the file line is "<i|s>\t<key>\t<value>".
        static Dictionary<string, object> s_Values;

        /// Drops the cached values; the next access reads the file again.
        public static void Reset() {
            // Unity's PlayerPrefs has no such call. The values are otherwise read from the file
            // only once, so a file that changes later, or a moved Engine.PersistentDataPath, is
            // not seen until this runs.
            s_Values = null;
        }

        static string FilePath {
            get { return Path.Combine(Engine.PersistentDataPath, FileName); }
        }

        static Dictionary<string, object> Values {
            get {
                if (s_Values == null) {
                    s_Values = Load();
                }
                return s_Values;
            }
        }

        static Dictionary<string, object> Load() {
            Dictionary<string, object> values = new Dictionary<string, object>();
            string path = FilePath;
            if (!File.Exists(path)) {
                return values;
            }
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8)) {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) {
                    continue;
                }
                string key = Unescape(parts[1]);
                string value = Unescape(parts[2]);
                switch (parts[0]) {
                    case "i":
                        values[key] = int.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "s":
                        values[key] = value;
                        break;
                }
            }
            return values;
        }

        public static void Save() {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in Values) {
                string kind;
                string value;
                if (pair.Value is int) {
                    kind = "i";
                    value = ((int)pair.Value).ToString(CultureInfo.InvariantCulture);
                } else {
                    kind = "s";
                    value = (string)pair.Value;
                }
                sb.Append(kind).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(value)).Append('\n');
            }
            Directory.CreateDirectory(Engine.PersistentDataPath);
            File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
        }

        static string Escape(string s) {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s) {
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++) {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length) {
                    char next = s[++i];
                    switch (next) {
                        case 't': sb.Append('\t'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        default: sb.Append(next); break;
                    }
                } else {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        static void Set(string key, object value) {
            Values[key] = value;
            // Each set, and each DeleteKey or DeleteAll below, rewrites the whole file at once.
            // Unity keeps changes in memory until Save is called or the application quits.
            Save();
        }

        public static void SetInt(string key, int value) {
            Set(key, value);
        }

        public static void SetString(string key, string value) {
            Set(key, value ?? "");
        }

        public static int GetInt(string key) {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue) {
            object value;
            return Values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
        }

        public static string GetString(string key) {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue) {
            object value;
            return Values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
        }

        public static bool HasKey(string key) {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key) {
            if (Values.Remove(key)) {
                Save();
            }
        }

        public static void DeleteAll() {
            Values.Clear();
            Save();
        }
    }
}
