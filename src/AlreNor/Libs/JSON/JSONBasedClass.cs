namespace AlreNor.Libs.JSON
{
    /// <summary>
    /// Base of the models built from JSON: made with a parameterless constructor, filled by Init and
    /// written back by ToJSON. Wherever a JSONNode is expected, a model stands for its ToJSON().
    /// </summary>
    public abstract class JSONBasedClass
    {
        public abstract void Init(JSONObject json);

        /// <summary>
        /// Init for an entry read under a key (e.g. of a JSON map); by default the key is not used.
        /// </summary>
        public virtual void Init(JSONObject json, string id)
        {
            Init(json);
        }

        public virtual JSONObject ToJSON()
        {
            return new JSONObject();
        }

        /// <summary>
        /// The key this model is cached under among its pages; by default the value of
        /// pageIndexKey in its JSON.
        /// </summary>
        public virtual string GetPageIndex(string pageIndexKey = "")
        {
            return ToJSON()[pageIndexKey];
        }

        public static implicit operator JSONNode(JSONBasedClass model)
        {
            return model?.ToJSON();
        }
    }
}
