/*
 * Holds a promoted application's links per platform as a string map, read from and written back to
 * a flat JSON object, and picks one link to open. Init turns each JSON key into a map entry, with
 * its value read as a string. GetURL scans a fixed preference list and returns the first link
 * present, or null when none of the listed keys exist.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using AlreNor.Libs.JSON;

namespace AlreNor.Services.MetaGame.CrossPromotion
{
    public class CrossPlaterformLinks : JSONBasedClass
    {
        Dictionary<string, string> links;
        public CrossPlaterformLinks() : base()
        {
            links = new Dictionary<string, string>();
        }

        public CrossPlaterformLinks(JSONObject json) : this()
        {
            Init(json);
        }

        public override void Init(JSONObject json)
        {
            // Dictionary.Add throws on a duplicate key, so a second Init on the same instance with
            // an overlapping key throws.
            foreach (string key in json.Keys)
            {
                links.Add(key, json[key].AsString);
            }
        }

        public override JSONObject ToJSON()
        {
            JSONObject result = new JSONObject();

            foreach (KeyValuePair<string, string> link in links)
            {
                result.Add(link.Key, link.Value);
            }

            return result;
        }

        public bool TryGetValue(string key, out string url)
        {
            return links.TryGetValue(key, out url);
        }

        public string GetURL()
        {
            // Example: links holding only "web" and "ios" give the web URL; "branch" beats every
            // other key. Keys not in this list are kept but never chosen.
            List<string> prefered_order = new List<string>();
            prefered_order.Add("branch");
            prefered_order.Add("android");
            prefered_order.Add("web");
            prefered_order.Add("ios");

           foreach(string key in prefered_order)
            {
                if (links.ContainsKey(key))
                    return links[key];
            }

            return null;
        }
    }
}
