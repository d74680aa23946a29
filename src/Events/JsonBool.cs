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
