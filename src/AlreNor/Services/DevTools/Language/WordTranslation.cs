/*
 * Maps language codes to the text of one word, built from a flat JSON object. A lookup for a
 * missing language falls back to the "en" entry.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;

namespace AlreNor.Services.DevTools.Language
{
    public class WordTranslation : JSONBasedClass
    {
        private Dictionary<string, string> translations;

        public WordTranslation(JSONObject json)
        {
            Init(json);
        }

        public string TryGetTranslation(string key)
        {
            string translation;
            // With {"en":"Thanks","de":"Danke"}, a lookup for "fr" returns "Thanks"; if "en" is
            // also absent, the indexer throws KeyNotFoundException.
            return translations.TryGetValue(key, out translation) ? translation : translations["en"];
        }

        /// <summary>
        /// Eg. "de":"Danke schön."
        /// </summary>
        public override void Init(JSONObject json)
        {
            translations = new Dictionary<string, string>();
            foreach (var key in json.Keys)
                translations.Add(key, json[key]);
        }

        public override string ToString()
        {
            var result = string.Empty;
            foreach (var pair in translations)
                result += "{" + pair.Key + ", " + pair.Value + "} ";
            return result;
        }
    }
}
