using System.Collections.Generic;
using AlreNor.Libs.JSON;

namespace AlreNor.Tools.Extensions
{
    /// <summary>
    /// Conversions between JSON and lists or maps of models; each model is made with new T() then Init.
    /// </summary>
    public static class JSONExtensions
    {
        /// <summary>
        /// One model per element; a null array gives an empty list.
        /// </summary>
        public static List<T> ConvertIntoList<T>(this JSONArray array) where T : JSONBasedClass, new()
        {
            List<T> list = new List<T>();
            if (array == null)
                return list;
            foreach (JSONNode node in array)
            {
                T item = new T();
                item.Init(node.AsObject);
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Each model's ToJSON(); a null list gives null.
        /// </summary>
        public static JSONArray ConvertIntoJSONArray<T>(this List<T> list) where T : JSONBasedClass
        {
            if (list == null)
                return null;
            JSONArray array = new JSONArray();
            foreach (T item in list)
                array.Add(item);
            return array;
        }

        /// <summary>
        /// The model the object holds; a null object gives null.
        /// </summary>
        public static T ConvertInto<T>(this JSONObject json) where T : JSONBasedClass, new()
        {
            if (json == null)
                return null;
            T item = new T();
            item.Init(json);
            return item;
        }

        /// <summary>
        /// One model per key, each given its key as id; a null object gives null.
        /// </summary>
        public static Dictionary<string, T> ConvertIntoDictionary<T>(this JSONObject json) where T : JSONBasedClass, new()
        {
            if (json == null)
                return null;
            Dictionary<string, T> dictionary = new Dictionary<string, T>();
            foreach (string key in json.Keys)
            {
                T item = new T();
                item.Init(json[key].AsObject, key);
                dictionary[key] = item;
            }
            return dictionary;
        }

        #region ConvertToJSON (a null dictionary gives null)

        public static JSONObject ConvertToJSON(this Dictionary<string, string> dictionary)
        {
            if (dictionary == null)
                return null;
            JSONObject json = new JSONObject();
            foreach (KeyValuePair<string, string> pair in dictionary)
                json.Add(pair.Key, pair.Value);
            return json;
        }

        public static JSONObject ConvertToJSON(this Dictionary<string, JSONObject> dictionary)
        {
            if (dictionary == null)
                return null;
            JSONObject json = new JSONObject();
            foreach (KeyValuePair<string, JSONObject> pair in dictionary)
                json.Add(pair.Key, pair.Value);
            return json;
        }

        public static JSONObject ConvertToJSON<T>(this Dictionary<string, T> dictionary) where T : JSONBasedClass
        {
            if (dictionary == null)
                return null;
            JSONObject json = new JSONObject();
            foreach (KeyValuePair<string, T> pair in dictionary)
                json.Add(pair.Key, pair.Value);
            return json;
        }

        #endregion
    }
}
