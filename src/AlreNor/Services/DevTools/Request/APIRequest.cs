/*
 * Describes one backend call (a route, optional JSON parameters and two flags) and converts it to
 * and from JSON under the keys "route", "parameters", "useAdmin" and "useAppSlug".
 */
using AlreNor.Libs.JSON;

namespace AlreNor.Services.DevTools.Request
{
    public class APIRequest : JSONBasedClass
    {
        #region Constructors

        public APIRequest() { }
        /// <summary>
        /// Unless told otherwise, a request does not use admin and does use the app slug.
        /// </summary>
        public APIRequest(string route, JSONObject parameters = null, bool useAdmin = false, bool useAppSlug = true)
        {
            Route = route;
            Parameters = parameters;
            UseAdmin = useAdmin;
            UseAppSlug = useAppSlug;
        }

        #endregion Constructors

        #region Properties

        public string Route { get; private set; }
        public JSONObject Parameters { get; private set; }
        public bool UseAdmin { get; private set; }
        public bool UseAppSlug { get; private set; }

        #endregion Properties

        #region JSONBasedClass

        /// <summary>
        /// Convert a JSONObject to a local class
        /// </summary>
        /// <param name="json"></param>
        public override void Init(JSONObject json)
        {
            // A null object leaves every property as it was, whether defaults or values set by the
            // constructor.
            if (json == null)
                return;
            Route = json["route"].AsString;
            Parameters = json["parameters"].AsObject;
            UseAdmin = json["useAdmin"].AsBool;
            UseAppSlug = json["useAppSlug"].AsBool;
        }

        /// <summary>
        /// Convert a local class to a JSON Format
        /// </summary>
        /// <returns></returns>
        public override JSONObject ToJSON()
        {
            var json = new JSONObject();
            // These keys match the ones Init reads, so passing this output to Init restores the
            // same four values.
            json.Add("route", Route);
            json.Add("parameters", Parameters);
            json.Add("useAdmin", UseAdmin);
            json.Add("useAppSlug", UseAppSlug);
            return json;
        }

        #endregion
    }
}
