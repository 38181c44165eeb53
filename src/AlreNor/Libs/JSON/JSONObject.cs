using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace AlreNor.Libs.JSON
{
    /// <summary>
    /// A JSON object that keeps its keys in insertion order. Adding or setting a key that is
    /// already there replaces its value; a C# null value is stored as JSON null.
    /// </summary>
    public class JSONObject : JSONNode, IEnumerable
    {
        private readonly OrderedDictionary<string, JSONNode> values = new OrderedDictionary<string, JSONNode>();

        /// <summary>
        /// A null key throws ArgumentNullException.
        /// </summary>
        public override JSONNode this[string key]
        {
            get
            {
                JSONNode value;
                return values.TryGetValue(key, out value) ? value : JSONNull.Instance;
            }
            set { values[key] = value ?? JSONNull.Instance; }
        }

        /// <summary>
        /// The value at that position in insertion order.
        /// </summary>
        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < values.Count ? values.GetAt(index).Value : JSONNull.Instance; }
        }

        public override int Count
        {
            get { return values.Count; }
        }

        public IEnumerable<string> Keys
        {
            get { return values.Keys; }
        }

        public override JSONObject AsObject
        {
            get { return this; }
        }

        public void Add(string key, JSONNode value)
        {
            this[key] = value;
        }

        /// <summary>
        /// Adds the pair and returns this object, for chaining.
        /// </summary>
        public JSONObject Accumulate(string key, JSONNode value)
        {
            this[key] = value;
            return this;
        }

        /// <summary>
        /// True when the key is present, even with a JSON null value.
        /// </summary>
        public bool Has(string key)
        {
            return values.ContainsKey(key);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return values.GetEnumerator();
        }

        internal override void Write(StringBuilder builder)
        {
            builder.Append('{');
            bool first = true;
            foreach (KeyValuePair<string, JSONNode> pair in values)
            {
                if (!first)
                    builder.Append(',');
                first = false;
                WriteString(builder, pair.Key);
                builder.Append(':');
                pair.Value.Write(builder);
            }
            builder.Append('}');
        }
    }
}
