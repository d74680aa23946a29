/*
 * Builds JSON array text by joining each item's own text with commas in list order, writing a null
 * item as null.
 */
using System.Collections.Generic;
using System.Text;

namespace Events
{
    /// <summary>
    /// A JSON array of values; a null item is written as null.
    /// </summary>
    public class JsonArray : IDescribable
    {
        public readonly List<IDescribable> Items;

        public JsonArray(List<IDescribable> items)
        {
            // The caller's list is kept, not copied, so later changes to it show up in later
            // output.
            Items = items;
        }

        public string Describe()
        {
            StringBuilder text = new StringBuilder("[");
            for (int i = 0; i < Items.Count; i++)
            {
                if (i > 0)
                {
                    text.Append(',');
                }
                text.Append(Items[i] == null ? "null" : Items[i].Describe());
            }
            // An empty list gives "[]".
            return text.Append(']').ToString();
        }
    }
}
