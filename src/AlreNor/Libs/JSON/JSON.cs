/*
 * Parses JSON text with a recursive-descent reader over a string and a forward-moving position.
 * ReadValue looks at the next non-space character and hands off to the object, array, string,
 * literal or number reader. The object and array readers call ReadValue again for nested values.
 * Every syntax error is raised as a FormatException inside the reader, and Parse turns it into a
 * null result.
 */
using System;
using System.Globalization;
using System.Text;

namespace AlreNor.Libs.JSON
{
    /// <summary>
    /// Reads JSON text into nodes.
    /// </summary>
    public static class JSON
    {
        /// <summary>
        /// The node the text holds, or null when the text is not valid JSON.
        /// </summary>
        public static JSONNode Parse(string text)
        {
            if (text == null)
                return null;
            try
            {
                Reader reader = new Reader(text);
                JSONNode node = reader.ReadValue();
                // Anything but whitespace after the first value fails the whole parse. For "1 2",
                // 1 is read, then the position stops at '2' rather than the end, so Parse returns
                // null.
                reader.SkipSpaces();
                return reader.AtEnd ? node : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private class Reader
        {
            private readonly string text;
            /// <summary>
            /// Index of the next unread character; it only moves forward.
            /// </summary>
            private int position;

            public Reader(string text)
            {
                this.text = text;
            }

            public bool AtEnd
            {
                get { return position >= text.Length; }
            }

            public void SkipSpaces()
            {
                while (!AtEnd && char.IsWhiteSpace(text[position]))
                    position++;
            }

            private char Next()
            {
                // Running out of text becomes a FormatException, which Parse turns into null.
                if (AtEnd)
                    throw new FormatException("Unexpected end of JSON text.");
                return text[position++];
            }

            private void Expect(char c)
            {
                SkipSpaces();
                if (Next() != c)
                    throw new FormatException("Expected '" + c + "'.");
            }

            /// <summary>
            /// Consumes c only when it is the next non-space character. On false, the position is
            /// left just after the skipped spaces.
            /// </summary>
            private bool Skip(char c)
            {
                SkipSpaces();
                if (AtEnd || text[position] != c)
                    return false;
                position++;
                return true;
            }

            public JSONNode ReadValue()
            {
                SkipSpaces();
                // At the end of the text, '\0' falls through to ReadNumber, which reads an empty
                // string and throws, so empty or whitespace-only text parses as null.
                char c = AtEnd ? '\0' : text[position];
                switch (c)
                {
                    case '{': return ReadObject();
                    case '[': return ReadArray();
                    case '"': return new JSONString(ReadString());
                    case 't': return ReadWord("true", new JSONBool(true));
                    case 'f': return ReadWord("false", new JSONBool(false));
                    case 'n': return ReadWord("null", JSONNull.Instance);
                    default: return ReadNumber();
                }
            }

            private JSONNode ReadWord(string word, JSONNode value)
            {
                // Compares at most the text that is left, so a cut-off "tru" differs from "true"
                // and throws.
                if (string.CompareOrdinal(text, position, word, 0, word.Length) != 0)
                    throw new FormatException("Unknown word.");
                position += word.Length;
                return value;
            }

            private JSONObject ReadObject()
            {
                JSONObject obj = new JSONObject();
                Expect('{');
                // "{}" returns an empty object before any key is read.
                if (Skip('}'))
                    return obj;
                do
                {
                    SkipSpaces();
                    // Keys must be quoted, because ReadString throws on any other first character.
                    string key = ReadString();
                    Expect(':');
                    // A repeated key overwrites the earlier value through the indexer:
                    // {"a":1,"a":2} gives one key with value 2.
                    obj[key] = ReadValue();
                }
                while (Skip(','));
                Expect('}');
                return obj;
            }

            private JSONArray ReadArray()
            {
                JSONArray array = new JSONArray();
                Expect('[');
                if (Skip(']'))
                    return array;
                do
                {
                    array.Add(ReadValue());
                }
                while (Skip(','));
                Expect(']');
                return array;
            }

            private string ReadString()
            {
                // Callers skip spaces first, because this reader expects the opening quote at the
                // current position.
                if (Next() != '"')
                    throw new FormatException("Expected a string.");
                StringBuilder builder = new StringBuilder();
                while (true)
                {
                    char c = Next();
                    if (c == '"')
                        return builder.ToString();
                    if (c != '\\')
                    {
                        // Raw control characters, newlines included, are kept as they are.
                        builder.Append(c);
                        continue;
                    }
                    c = Next();
                    switch (c)
                    {
                        case '"':
                        case '\\':
                        case '/': builder.Append(c); break;
                        case 'n': builder.Append('\n'); break;
                        case 'r': builder.Append('\r'); break;
                        case 't': builder.Append('\t'); break;
                        case 'b': builder.Append('\b'); break;
                        case 'f': builder.Append('\f'); break;
                        case 'u':
                            if (position + 4 > text.Length)
                                throw new FormatException("Short \\u escape.");
                            int code;
                            if (!int.TryParse(text.AsSpan(position, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                                throw new FormatException("Bad \\u escape.");
                            builder.Append((char)code);
                            position += 4;
                            break;
                        default: throw new FormatException("Bad escape.");
                    }
                }
            }

            private JSONNode ReadNumber()
            {
                int start = position;
                // Consumes the longest run of sign, digit, dot and exponent characters. Their
                // order is checked only by the parses below, so "1-2" fails.
                while (!AtEnd && "+-0123456789.eE".IndexOf(text[position]) >= 0)
                    position++;
                string number = text.Substring(start, position - start);
                long integer;
                // Text without '.', 'e' or 'E' that fits in a long stays exact, and a leading '+'
                // or zero is accepted: "+01" reads as 1. Anything else goes to double: "1e3" gives
                // 1000.
                if (number.IndexOfAny(new[] { '.', 'e', 'E' }) < 0
                    && long.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out integer))
                    return new JSONNumber(integer);
                double value;
                if (number.Length > 0 && double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    return new JSONNumber(value);
                throw new FormatException("Bad value.");
            }
        }
    }
}
