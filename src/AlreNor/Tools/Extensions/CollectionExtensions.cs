using System.Collections.Generic;

namespace AlreNor.Tools.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// The last element, or default(T) when the list is empty.
        /// </summary>
        public static T Last<T>(this IList<T> list)
        {
            return list.Count == 0 ? default(T) : list[list.Count - 1];
        }

        /// <summary>
        /// Shuffles the list in place (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T item = list[i];
                list[i] = list[j];
                list[j] = item;
            }
        }

        public static T GetRandomElement<T>(this List<T> list)
        {
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        /// <summary>
        /// Adds every entry of other; a key already present is replaced only when overwrite is set.
        /// </summary>
        public static void Add<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Dictionary<TKey, TValue> other, bool overwrite)
        {
            foreach (KeyValuePair<TKey, TValue> pair in other)
            {
                if (overwrite || !dictionary.ContainsKey(pair.Key))
                    dictionary[pair.Key] = pair.Value;
            }
        }
    }
}
