// Stand-in for UnityEngine.PlayerPrefs (Unity engine API): key/value preferences kept in a JSON file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, JToken> _values;
        static readonly object _lock = new object();

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, JToken> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, JToken>();
                try {
                    if (File.Exists(FilePath)) {
                        var o = JObject.Parse(File.ReadAllText(FilePath));
                        foreach (var p in o.Properties()) _values[p.Name] = p.Value;
                    }
                } catch (Exception e) {
                    Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message);
                }
                return _values;
            }
        }

        /// <summary>
        /// Each Set writes the whole file at once through Save, as do DeleteKey and DeleteAll;
        /// Unity keeps changes in memory until Save is called or the application quits.
        /// </summary>
        static void Set(string key, JToken value) { lock (_lock) { Values[key] = value; Save(); } }
        static JToken Get(string key, JTokenType type)
        {
            lock (_lock) {
                JToken v;
                return Values.TryGetValue(key, out v) && v.Type == type ? v : null;
            }
        }

        public static void SetInt(string key, int value) { Set(key, new JValue(value)); }
        public static void SetFloat(string key, float value) { Set(key, new JValue((double)value)); }
        public static void SetString(string key, string value) { Set(key, new JValue(value ?? "")); }
        public static int GetInt(string key, int defaultValue) { var v = Get(key, JTokenType.Integer); return v != null ? (int)v : defaultValue; }
        public static float GetFloat(string key, float defaultValue) { var v = Get(key, JTokenType.Float); return v != null ? (float)v : defaultValue; }
        public static string GetString(string key, string defaultValue) { var v = Get(key, JTokenType.String); return v != null ? (string)v : defaultValue; }
        public static bool HasKey(string key) { lock (_lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (_lock) { if (Values.Remove(key)) Save(); } }
        public static void DeleteAll() { lock (_lock) { Values.Clear(); Save(); } }

        public static void Save()
        {
            lock (_lock) {
                if (_values == null) return;
                var o = new JObject();
                foreach (var kv in _values) o[kv.Key] = kv.Value;
                try { File.WriteAllText(FilePath, o.ToString(Formatting.Indented)); }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not write " + FilePath + ": " + e.Message); }
            }
        }

        internal static void ResetCache() { lock (_lock) _values = null; }
    }
}
