using System.Globalization;
using System.Text;

namespace AlreNor.Libs.JSON
{
    /// <summary>
    /// A JSON value. Reading a key or position that is not there gives a node equal to null, and the
    /// As* getters never throw: AsString null, AsInt 0, AsBool false on anything they cannot read.
    /// </summary>
    public abstract class JSONNode
    {
        public static JSONNode Parse(string text)
        {
            return JSON.Parse(text);
        }

        #region Access

        public virtual JSONNode this[string key]
        {
            get { return JSONNull.Instance; }
            set { }
        }

        public virtual JSONNode this[int index]
        {
            get { return JSONNull.Instance; }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual string AsString
        {
            get { return null; }
        }

        public virtual int AsInt
        {
            get { return 0; }
        }

        public virtual bool AsBool
        {
            get { return false; }
        }

        internal virtual double AsDouble
        {
            get { return 0; }
        }

        /// <summary>
        /// This object; an empty object for a missing key or JSON null; null for other kinds.
        /// </summary>
        public virtual JSONObject AsObject
        {
            get { return null; }
        }

        public JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        public bool IsObject
        {
            get { return this is JSONObject; }
        }

        public bool IsArray
        {
            get { return this is JSONArray; }
        }

        #endregion

        #region Text

        /// <summary>
        /// The value's JSON text, so a string keeps its quotes.
        /// </summary>
        public string Stringified
        {
            get { return ToString(); }
        }

        /// <summary>
        /// Compact JSON text that Parse reads back.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            Write(builder);
            return builder.ToString();
        }

        internal abstract void Write(StringBuilder builder);

        internal static void WriteString(StringBuilder builder, string text)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else
                            builder.Append(c);
                        break;
                }
            }
            builder.Append('"');
        }

        #endregion

        #region Equality

        /// <summary>
        /// A missing node and JSON null equal null; strings, numbers and bools compare by value.
        /// </summary>
        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a is null || a is JSONNull)
                return b is null || b is JSONNull;
            return a.Equals(b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region Conversions

        public static implicit operator JSONNode(string value)
        {
            return value == null ? (JSONNode)JSONNull.Instance : new JSONString(value);
        }

        public static implicit operator JSONNode(int value)
        {
            return new JSONNumber(value);
        }

        public static implicit operator JSONNode(long value)
        {
            return new JSONNumber(value);
        }

        public static implicit operator JSONNode(float value)
        {
            return new JSONNumber(value);
        }

        public static implicit operator JSONNode(bool value)
        {
            return new JSONBool(value);
        }

        /// <summary>
        /// A string's value, null for null or missing, the JSON text of anything else.
        /// </summary>
        public static implicit operator string(JSONNode node)
        {
            if (node is null || node is JSONNull)
                return null;
            return node is JSONString text ? text.Value : node.ToString();
        }

        public static implicit operator int(JSONNode node)
        {
            return node is null ? 0 : node.AsInt;
        }

        public static implicit operator bool(JSONNode node)
        {
            return !(node is null) && node.AsBool;
        }

        public static implicit operator float(JSONNode node)
        {
            return node is null ? 0 : (float)node.AsDouble;
        }

        #endregion
    }
}
