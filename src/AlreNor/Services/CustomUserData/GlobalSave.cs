/*
 * Holds arbitrary JSON values by top-level key: Init copies each key of the object in, ToJSON
 * copies them into a new object, and Reset empties the map.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;

namespace AlreNor.Services.CustomUserData {
    /// <summary>
    /// Free key/value data of the player.
    /// </summary>
    public class GlobalSave : DataSave {

        private readonly Dictionary<string, JSONNode> _values = new Dictionary<string, JSONNode>();

        public bool HasKey(string key) {
            return _values.ContainsKey(key);
        }

        public void DeleteKey(string key) {
            _values.Remove(key);
        }

        public void Set(string key, JSONNode value) {
            _values[key] = value;
        }

        public JSONNode Get(string key, JSONNode defaultValue) {
            // A stored JSON null is returned as it is, not replaced by defaultValue.
            return _values.TryGetValue(key, out JSONNode value) ? value : defaultValue;
        }

        public override void Reset() {
            _values.Clear();
        }

        public override void Init(JSONObject json) {
            // Merges into the current values and overwrites matching keys; keys absent from json
            // stay unless Reset ran first, as DataSave.Restore does.
            foreach (string key in json.Keys) {
                _values[key] = json[key];
            }
        }

        public override JSONObject ToJSON() {
            var json = new JSONObject();
            foreach (var kvp in _values) {
                json[kvp.Key] = kvp.Value;
            }
            return json;
        }
    }
}
