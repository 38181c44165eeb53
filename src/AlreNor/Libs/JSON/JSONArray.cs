/*
 * Holds array items in a list in insertion order, and writes them back as compact JSON, with
 * commas between items and no spaces.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace AlreNor.Libs.JSON
{
    /// <summary>
    /// A JSON array. A position out of range reads as a node equal to null.
    /// </summary>
    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        private readonly List<JSONNode> items = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            // An index out of range, negative ones included, gives JSONNull.Instance rather than
            // throwing.
            get { return index >= 0 && index < items.Count ? items[index] : JSONNull.Instance; }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public void Add(JSONNode item)
        {
            // A C# null is stored as JSON null, so Write can call each item without a null check.
            items.Add(item ?? JSONNull.Instance);
        }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        internal override void Write(StringBuilder builder)
        {
            builder.Append('[');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                    builder.Append(',');
                items[i].Write(builder);
            }
            builder.Append(']');
        }
    }
}
