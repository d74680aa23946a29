using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Core;
using ProtoBuf;

/// <summary>
/// Key/value table kept as one "key:value,key:value" string, so it can be both an XML attribute and
/// a single protobuf string field.
/// </summary>
[ProtoBuf.ProtoContract]
public class XmlDictionary<TValue> : System.Xml.Serialization.IXmlSerializable
{
    [ProtoBuf.ProtoMember(2)]
    public ProtoNullable<bool> OnlineSaved;

    protected Dictionary<string, TValue> entries = new Dictionary<string,TValue>();
    public Dictionary<string, TValue> Dictionary { get { return entries; } }

    public TValue this[string key]
    {
        get { return entries[key]; }
        set { entries[key] = value; }
    }

    /// <summary>
    /// Protobuf sees the entries only through this string; setting it merges the parsed pairs into
    /// the existing entries rather than replacing them.
    /// </summary>
    [ProtoBuf.ProtoMember(1)]
    public string ProtoValue
    {
        get { return XmlToString(); }
        set { XmlFromString(value); }
    }

    public System.Xml.Schema.XmlSchema GetSchema()
    {
        // This returns NULL, so it doesn't need to be specially defined.
        return null;
    }

    // implement the XML deserialization.
    public void ReadXml(System.Xml.XmlReader reader)
    {
        //read the "entries" attribute
        string list = reader.GetAttribute("entries");
        XmlFromString(list);

        // A missing or empty attribute clears OnlineSaved; any text other than "False" counts as
        // true.
        list = reader.GetAttribute("OnlineSaved");
        if (String.IsNullOrEmpty(list))
            OnlineSaved.Clear();
        else
            OnlineSaved.SetValue(list != false.ToString());
        // Moves the reader past this element; without it the enclosing deserializer would read the
        // same element again.
        reader.Read();
    }

    // implement the XML serialization.
    public void WriteXml(System.Xml.XmlWriter writer)
    {
        writer.WriteAttributeString("entries", XmlToString());
        if (OnlineSaved.HasValue)
            writer.WriteAttributeString("OnlineSaved", OnlineSaved.GetValue().ToString());
    }

    public override string ToString()
    {
        return XmlToString();
    }

    /// <summary>
    /// Returns null for a null or empty string and for an odd number of atoms, even though the
    /// complete pairs were still parsed.
    /// </summary>
    public static XmlDictionary<TValue> Deserialize(string s)
    {
        XmlDictionary<TValue> dictionary = new XmlDictionary<TValue>();
        if (!dictionary.XmlFromString(s))
            return null;

        return dictionary;
    }

    public bool TryGetValue(string key, out TValue value)
    {
        return entries.TryGetValue(key, out value);
    }

    /// <summary>
    /// Only string and int are supported; for any other type this logs and returns null, and the
    /// later cast then fails for value types.
    /// </summary>
    private object TValueFromString(string s)
    {
        if (typeof(TValue) == typeof(string))
            return s;
        else if (typeof(TValue) == typeof(int))
            return int.Parse(s);
        else
            Logger.CriticalError("XmlDictionary supports only string and int values");

        return null;
    }

    // the '\0' is intentionally omitted since this field is represented as a xml-attribute.
    private static char[] cDelimiters = { ',', ':' };

    //populate the entries from string, return true if string was successfully parsed
    private bool XmlFromString(string newValue)
    {
        // Leaves existing entries untouched and reports failure on empty input.
        if (string.IsNullOrEmpty(newValue))
            return false;

        bool allParsed = true;

        // Populate actual dictionary with atoms from attribute string.
        string[] atoms = newValue.Split(cDelimiters);
        int iCount = atoms.Length;
        // A trailing key without a value is dropped, e.g. "a:1,b" keeps only a=1.
        if (iCount % 2 != 0) // must be a pair...
        {
            Logger.LogError(GetType().Name + ": inconsistent attribute count, string = " + newValue);
            iCount--;
            allParsed = false;
        }

        // Keys repeated in the string overwrite earlier ones; the last pair wins.
        for (int i = 0; i < iCount; )
        {
            string key = atoms[i++];
            string strVal = atoms[i++];
            object val = TValueFromString(strVal);

            entries[key] = (TValue)val;
        }

        return allParsed;
    }

    //create a pretty-printed string representation of the dictionary
    private string XmlToString()
    {
        // Check whether the key-value pairs contain delimiter elements.
        foreach (string key in entries.Keys.Where(key => cDelimiters.Any(c => (key + entries[key]).Contains(c))))
            Logger.LogWarning(string.Format(
                "{0}: key-value pair isn't allowed to contain delimiter elements ({1}:{2})",
                GetType().Name, key, entries[key]));

        // Builds "k1:v1,k2:v2," and trims the trailing comma; an empty table gives an empty
        // string, which does not parse back.
        string aggregate = entries.Keys.Aggregate(string.Empty, (current, key) =>
            current + string.Format("{0}:{1},", key, entries[key]));

        return aggregate.Trim(',');
    }
}
