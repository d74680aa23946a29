/*
 * Holds an integer count per item id on top of XmlDictionary. Missing ids read as zero, additions
 * never drop a count below zero, and counts can be summed by id prefix or merged from another set.
 * Counts also convert to and from a comma-separated text form whose final field carries an extra
 * string, which Parse returns separately.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProtoBuf;

namespace Ads
{
    [ProtoContract]
    public class ItemCounts : XmlDictionary<int>
    {
        /// <summary>
        /// protobuf-net does not read the members a contract inherits, so the entries string of
        /// XmlDictionary is declared here under its number too.
        /// </summary>
        [ProtoMember(1)]
        private string Entries
        {
            get { return ProtoValue; }
            set { ProtoValue = value; }
        }

        /// <summary>
        /// A "*" key in l clears this map first, turning the merge into a replacement. Every key of
        /// l, "*" included, is then added. Example: {gold:5} merged with {"*":0, gold:2} gives
        /// {gold:2, "*":0}; without "*" it would give gold 7.
        /// </summary>
        public void MergeFrom(ItemCounts l)
        {
            if (l.Dictionary.ContainsKey("*"))
            {
                RemoveAll();
            }

            foreach (string text in l.Dictionary.Keys)
            {
                int num = l[text];
                AddCount(text, num);
            }
        }

        public void RemoveAll()
        {
            entries.Clear();
        }

        /// <summary>
        /// Reads "id,count" pairs and returns in m the field left after the last pair. Example:
        /// "a,3,b,4,x" gives a=3, b=4 and m "x". "a,3," (what Serialize writes with an empty tail)
        /// gives m "". "a,3" has no tail field, so an error is logged and m is empty. A count that
        /// is not an int is logged and its pair skipped.
        /// </summary>
        public static ItemCounts Parse(string l, out string m)
        {
            var itemCounts = new ItemCounts();
            string[] array = l.Split(new char[]
            {
                ','
            });
            int i;
            for (i = 0; i + 1 < array.Length; i += 2)
            {
                string text = array[i];
                string text2 = array[i + 1];
                int num;
                if (!int.TryParse(text2, out num))
                {
                    Core.Logger.LogError("23" + l, null);
                }
                else
                {
                    itemCounts.SetCount(text, num);
                }
            }

            if (i >= array.Length)
            {
                Core.Logger.LogError("failed to deserialize InAppInventoryItems '" + l + "24", null);
                m = string.Empty;
            }
            else
            {
                m = array[i];
            }

            return itemCounts;
        }

        public int A(string l)
        {
            return GetCount(l);
        }

        /// <summary>
        /// Returns 0 for an id that has no entry, instead of reading it through the indexer.
        /// </summary>
        public int GetCount(string l)
        {
            if (entries.ContainsKey(l))
            {
                return this[l];
            }

            return 0;
        }

        /// <summary>
        /// Case-insensitive prefix match on ids; returns 0 when nothing matches.
        /// </summary>
        public int SumByPrefix(string l)
        {
            List<string> list = entries.Keys.ToList().FindAll(obj => obj.StartsWith(l, StringComparison.OrdinalIgnoreCase));
            int num = 0;
            foreach (string text in list)
            {
                num += this[text];
            }

            return num;
        }

        public List<int> GetCountsByPrefix(string l)
        {
            List<string> list = entries.Keys.ToList().FindAll(obj => obj.StartsWith(l, StringComparison.OrdinalIgnoreCase));
            return (from x in list
                select entries[x]).ToList();
        }

        /// <summary>
        /// Writes "id,count," for each entry and then l, the form Parse reads back.
        /// </summary>
        public string Serialize(string l)
        {
            var stringWriter = new StringWriter();
            foreach (string key in Dictionary.Keys)
            {
                stringWriter.Write(key);
                stringWriter.Write(",");
                stringWriter.Write(Dictionary[key]);
                stringWriter.Write(",");
            }

            stringWriter.Write(l);
            return stringWriter.ToString();
        }

        public void SetCount(string l, int m)
        {
            this[l] = m;
        }

        /// <summary>
        /// Clamps the result at zero: 3 plus -5 stores 0, and a new id given a negative amount
        /// stores 0.
        /// </summary>
        internal void AddCount(string l, int m)
        {
            if (entries.ContainsKey(l))
            {
                this[l] += m;
                if (this[l] < 0)
                {
                    this[l] = 0;
                }

                return;
            }

            this[l] = ((m >= 0) ? m : 0);
        }
    }
}
