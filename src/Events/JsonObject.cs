using System;
using System.Collections.Generic;
using System.Text;

namespace Events
{
    /// <summary>
    /// An ordered JSON object. Values added with a key are members; values added without one, or
    /// at an index, are items, and an object that holds only items is written as an array. The
    /// builder links a child to its parent (aye) and, for SetKey/ClearKey children, marks it with
    /// ayf and the key it is stored under (ayG).
    /// </summary>
    public class JsonObject
    {
        public JsonObject aye;
        public bool ayf;
        public string ayG;

        private readonly List<KeyValuePair<string, IDescribable>> members = new List<KeyValuePair<string, IDescribable>>();
        private readonly List<IDescribable> items = new List<IDescribable>();

        public JsonObject()
        {
        }

        public JsonObject(JsonObject parent)
        {
            aye = parent;
        }

        /// <summary>
        /// Sets the member key; a key given again replaces its value in place.
        /// </summary>
        public void A(string key, IDescribable value)
        {
            for (int i = 0; i < members.Count; i++)
            {
                if (members[i].Key == key)
                {
                    members[i] = new KeyValuePair<string, IDescribable>(key, value);
                    return;
                }
            }
            members.Add(new KeyValuePair<string, IDescribable>(key, value));
        }

        /// <summary>
        /// Sets the item at index, filling any gap before it with null.
        /// </summary>
        public void A(int index, IDescribable value)
        {
            while (items.Count <= index)
            {
                items.Add(new JsonNull());
            }
            items[index] = value;
        }

        /// <summary>
        /// Appends an item.
        /// </summary>
        public void A(IDescribable value)
        {
            items.Add(value);
        }

        /// <summary>
        /// This object as a value of another one.
        /// </summary>
        public IDescribable B()
        {
            return new JsonNestedObject(this);
        }

        /// <summary>
        /// The JSON text. Items of an object that also has members are written under their index.
        /// </summary>
        public string A()
        {
            StringBuilder text = new StringBuilder();
            if (members.Count == 0 && items.Count > 0)
            {
                text.Append('[');
                for (int i = 0; i < items.Count; i++)
                {
                    if (i > 0)
                    {
                        text.Append(',');
                    }
                    text.Append(Describe(items[i]));
                }
                text.Append(']');
                return text.ToString();
            }
            text.Append('{');
            bool first = true;
            foreach (KeyValuePair<string, IDescribable> member in members)
            {
                if (!first)
                {
                    text.Append(',');
                }
                first = false;
                text.Append(JsonString.Quote(member.Key)).Append(':').Append(Describe(member.Value));
            }
            for (int i = 0; i < items.Count; i++)
            {
                if (!first)
                {
                    text.Append(',');
                }
                first = false;
                text.Append(JsonString.Quote(i.ToString())).Append(':').Append(Describe(items[i]));
            }
            text.Append('}');
            return text.ToString();
        }

        private static string Describe(IDescribable value)
        {
            return value == null ? "null" : value.Describe();
        }
    }
}
