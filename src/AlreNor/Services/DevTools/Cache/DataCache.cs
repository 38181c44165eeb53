using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Unity;

namespace AlreNor.Services.DevTools.Cache
{
    /// <summary>
    /// Entries kept in memory and saved to one JSON file under persistentDataPath, read back on
    /// first use after a restart. Cached objects stay live: their JSON is built only when saving,
    /// and an entry read back from the file is rebuilt once (new T() + Init), then kept.
    /// A duration of -1 never expires. The trailing bool is saveNow on setters (write the file at
    /// once, else in the next Update) and forceReload on getters (read the file again).
    /// </summary>
    public static class DataCache
    {
        private class Entry
        {
            public object Value;
            /// <summary>Unix milliseconds, or -1 for never.</summary>
            public long Expiry;
        }

        private static Dictionary<string, Entry> _entries;
        private static string _loadedPath;
        private static bool _saveScheduled;

        private static string FilePath => UnityEngine.Application.persistentDataPath + "/DataCache.json";

        #region Getters

        public static T GetOne<T>(string key, bool forceReload = false) where T : JSONBasedClass, new()
        {
            return Get(key, forceReload, node => node.AsObject.ConvertInto<T>());
        }

        public static JSONObject GetJSONObject(string key, bool forceReload = false)
        {
            return Get(key, forceReload, node => node.AsObject);
        }

        public static JSONNode GetValue(string key, JSONNode defaultValue = null, bool forceReload = false)
        {
            return Get(key, forceReload, node => node) ?? defaultValue;
        }

        public static List<T> GetList<T>(string key, bool forceReload = false) where T : JSONBasedClass, new()
        {
            return Get(key, forceReload, node => node.AsArray.ConvertIntoList<T>());
        }

        /// <summary>
        /// The live entry, or null when missing or expired. An entry read from the file is rebuilt
        /// from its JSON and kept, so later reads return the same instance.
        /// </summary>
        internal static T Get<T>(string key, bool forceReload, Func<JSONNode, T> rebuild) where T : class
        {
            if (forceReload)
                Load();
            if (!Entries.TryGetValue(key, out Entry entry))
                return null;
            if (entry.Expiry >= 0 && entry.Expiry <= GetTimeStamp())
            {
                Entries.Remove(key);
                return null;
            }
            if (entry.Value is T value)
                return value;

            value = rebuild(ToNode(entry.Value));
            if (value != null && entry.Value is JSONNode && !(value is JSONNode))
                entry.Value = value;
            return value;
        }

        /// <summary>
        /// Unix time in milliseconds.
        /// </summary>
        public static long GetTimeStamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        #endregion

        #region Setters

        public static void CacheOne<T>(string key, T value, long duration = -1, TIME_UNIT unit = TIME_UNIT.Milliseconds, bool saveNow = false) where T : JSONBasedClass
        {
            Cache(key, value, duration, saveNow);
        }

        public static void CacheJSONObject(string key, JSONObject json, long duration = -1, TIME_UNIT unit = TIME_UNIT.Milliseconds, bool saveNow = false)
        {
            Cache(key, json, duration, saveNow);
        }

        public static void CacheValue(string key, JSONNode value, long duration = -1, TIME_UNIT unit = TIME_UNIT.Milliseconds, bool saveNow = false)
        {
            Cache(key, value, duration, saveNow);
        }

        public static void CacheList<T>(string key, List<T> list, long duration = -1, TIME_UNIT unit = TIME_UNIT.Milliseconds, bool saveNow = false) where T : JSONBasedClass
        {
            Cache(key, list, duration, saveNow);
        }

        /// <summary>
        /// Stores a JSONNode, a JSONBasedClass, or a list or string-keyed dictionary of them.
        /// </summary>
        internal static void Cache(string key, object value, long duration, bool saveNow)
        {
            Entries[key] = new Entry { Value = value, Expiry = duration < 0 ? -1 : GetTimeStamp() + duration };
            if (saveNow)
                Save();
            else
                ScheduleSave();
        }

        public static void RemoveOne(string key)
        {
            Entries.Remove(key);
            ScheduleSave();
        }

        /// <summary>
        /// Empties the cache and its file at once.
        /// </summary>
        public static void RemoveAll()
        {
            Entries.Clear();
            Save();
        }

        #endregion

        #region File

        /// <summary>
        /// Read on first use, and again whenever persistentDataPath points elsewhere.
        /// </summary>
        private static Dictionary<string, Entry> Entries
        {
            get
            {
                if (_entries == null || _loadedPath != FilePath)
                    Load();
                return _entries;
            }
        }

        private static void Load()
        {
            _entries = new Dictionary<string, Entry>();
            _loadedPath = FilePath;
            JSONObject root = File.Exists(FilePath) ? JSONNode.Parse(File.ReadAllText(FilePath))?.AsObject : null;
            if (root == null)
                return;
            foreach (string key in root.Keys)
                _entries[key] = new Entry { Value = root[key]["value"], Expiry = long.Parse(root[key]["expiry"].AsString) };
        }

        private static void ScheduleSave()
        {
            if (_saveScheduled)
                return;
            _saveScheduled = true;
            MainThreadExecutor.ExecuteInUpdate(Save);
        }

        private static void Save()
        {
            _saveScheduled = false;
            var root = new JSONObject();
            foreach (KeyValuePair<string, Entry> pair in Entries)
            {
                if (pair.Value.Expiry < 0 || pair.Value.Expiry > GetTimeStamp())
                    root[pair.Key] = new JSONObject { { "value", ToNode(pair.Value.Value) }, { "expiry", pair.Value.Expiry.ToString() } };
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, root.ToString());
        }

        private static JSONNode ToNode(object value)
        {
            switch (value)
            {
                case JSONNode node:
                    return node;
                case JSONBasedClass item:
                    return item.ToJSON();
                case IDictionary map:
                    var json = new JSONObject();
                    foreach (DictionaryEntry pair in map)
                        json[(string)pair.Key] = ToNode(pair.Value);
                    return json;
                case IEnumerable list:
                    var array = new JSONArray();
                    foreach (object element in list)
                        array.Add(ToNode(element));
                    return array;
                default:
                    return null;
            }
        }

        #endregion
    }
}
