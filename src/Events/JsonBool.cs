// The game's own class: JsonBool (missing from the first commit, written from its callers).
namespace Events
{
    /// <summary>
    /// A JSON true or false.
    /// </summary>
    public class JsonBool : IDescribable
    {
        public readonly bool Value;

        public JsonBool(bool value)
        {
            Value = value;
        }

        public string Describe()
        {
            return Value ? "true" : "false";
        }
    }
}
