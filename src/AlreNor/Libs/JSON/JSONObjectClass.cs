namespace AlreNor.Libs.JSON
{
    /// <summary>
    /// A model that keeps the object it was initialised with, as it is.
    /// </summary>
    public class JSONObjectClass : JSONBasedClass
    {
        public JSONObject Data { get; private set; }

        public override void Init(JSONObject json)
        {
            Data = json;
        }

        public override JSONObject ToJSON()
        {
            return Data;
        }
    }
}
