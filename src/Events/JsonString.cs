/*
 * Wraps a string as a JSON value and builds quoted JSON string literals; JsonObject also uses
 * Quote for its member keys.
 */
using System.Text;

namespace Events
{
    /// <summary>
    /// A JSON string value.
    /// </summary>
    public class JsonString : IDescribable
    {
        public readonly string Value;

        public JsonString(string value)
        {
            Value = value;
        }

        public string Describe()
        {
            // A null Value is written as the bare literal null, not as a quoted string.
            return Value == null ? "null" : Quote(Value);
        }

        /// <summary>
        /// The text in double quotes with quotes, backslashes and control characters escaped.
        /// </summary>
        public static string Quote(string text)
        {
            StringBuilder quoted = new StringBuilder("\"");
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': quoted.Append("\\\""); break;
                    case '\\': quoted.Append("\\\\"); break;
                    case '\n': quoted.Append("\\n"); break;
                    case '\r': quoted.Append("\\r"); break;
                    case '\t': quoted.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            quoted.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            quoted.Append(c);
                        }
                        break;
                }
            }
            return quoted.Append('"').ToString();
        }
    }
}
