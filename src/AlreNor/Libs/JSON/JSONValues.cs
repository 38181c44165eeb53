/*
 * Leaf values of the JSON tree: null, string, number and boolean. Each overrides the typed getters
 * that fit its kind, compares equal both to nodes of its own kind and to the matching plain C#
 * value, and appends its JSON text to a shared StringBuilder in Write.
 */
using System.Globalization;
using System.Text;

namespace AlreNor.Libs.JSON
{
    /// <summary>
    /// JSON null, also what a missing key or position reads as.
    /// </summary>
    internal sealed class JSONNull : JSONNode
    {
        /// <summary>
        /// One shared node stands for every null, and Equals and GetHashCode treat all nulls as the
        /// same.
        /// </summary>
        internal static readonly JSONNull Instance = new JSONNull();

        public override JSONObject AsObject
        {
            // Returns a fresh empty object on each call, so a missing key read as an object still
            // has keys to read.
            get { return new JSONObject(); }
        }

        public override bool Equals(object obj)
        {
            // A C# null also counts as equal, so node.Equals(null) is true here.
            return obj is null || obj is JSONNull;
        }

        public override int GetHashCode()
        {
            return 0;
        }

        internal override void Write(StringBuilder builder)
        {
            builder.Append("null");
        }
    }

    internal sealed class JSONString : JSONNode
    {
        internal readonly string Value;

        internal JSONString(string value)
        {
            Value = value;
        }

        public override string AsString
        {
            get { return Value; }
        }

        public override int AsInt
        {
            get
            {
                int result;
                // Parses whole numbers only, in invariant culture: "42" gives 42, while "4.2" or
                // "abc" fall back to 0.
                return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
            }
        }

        public override bool AsBool
        {
            get
            {
                bool result;
                // bool.TryParse ignores case, so "True" and "true" both give true, and anything
                // unparsable gives false.
                return bool.TryParse(Value, out result) && result;
            }
        }

        internal override double AsDouble
        {
            get
            {
                double result;
                // Exponents are accepted, so "1e3" gives 1000, but a comma decimal such as "1,5"
                // fails and gives 0.
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
            }
        }

        public override bool Equals(object obj)
        {
            return obj is string text ? text == Value : obj is JSONString node && node.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        internal override void Write(StringBuilder builder)
        {
            WriteString(builder, Value);
        }
    }

    /// <summary>
    /// A number, kept as a long when it is a whole number that fits one, else as a double.
    /// </summary>
    internal sealed class JSONNumber : JSONNode
    {
        private readonly long integer;
        private readonly double number;
        /// <summary>
        /// Only the long constructor sets this; the double constructor leaves it false even for a
        /// value like 3.0.
        /// </summary>
        private readonly bool isInteger;

        internal JSONNumber(long value)
        {
            integer = value;
            number = value;
            isInteger = true;
        }

        internal JSONNumber(double value)
        {
            number = value;
        }

        public override int AsInt
        {
            // A double is truncated toward zero, so 2.9 gives 2.
            get { return isInteger ? (int)integer : (int)number; }
        }

        public override bool AsBool
        {
            get { return number != 0; }
        }

        internal override double AsDouble
        {
            get { return number; }
        }

        public override bool Equals(object obj)
        {
            // Two whole numbers compare exactly as longs; otherwise both sides compare as doubles,
            // so JSONNumber(3L) equals JSONNumber(3.0).
            if (obj is JSONNumber other)
                return isInteger && other.isInteger ? integer == other.integer : number == other.number;
            if (obj is int || obj is long)
                return isInteger ? integer == System.Convert.ToInt64(obj) : number == System.Convert.ToDouble(obj);
            return (obj is float || obj is double) && number == System.Convert.ToDouble(obj);
        }

        public override int GetHashCode()
        {
            // Hashes the double, so 3L and 3.0, which compare equal, also hash alike.
            return number.GetHashCode();
        }

        internal override void Write(StringBuilder builder)
        {
            // Longs print exactly, doubles use the round-trip "R" format so that reparsing gives
            // the same value, and NaN or infinities, which JSON cannot hold, are written as null.
            if (isInteger)
                builder.Append(integer.ToString(CultureInfo.InvariantCulture));
            else if (double.IsFinite(number))
                builder.Append(number.ToString("R", CultureInfo.InvariantCulture));
            else
                builder.Append("null");
        }
    }

    internal sealed class JSONBool : JSONNode
    {
        private readonly bool value;

        internal JSONBool(bool value)
        {
            this.value = value;
        }

        public override bool AsBool
        {
            get { return value; }
        }

        public override bool Equals(object obj)
        {
            return obj is bool b ? b == value : obj is JSONBool node && node.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        internal override void Write(StringBuilder builder)
        {
            builder.Append(value ? "true" : "false");
        }
    }
}
