namespace Events
{
    /// <summary>
    /// A JsonObject used as a value.
    /// </summary>
    public class JsonNestedObject : IDescribable
    {
        public readonly JsonObject Value;

        public JsonNestedObject(JsonObject value)
        {
            Value = value;
        }

        public string Describe()
        {
            return Value == null ? "null" : Value.A();
        }
    }
}
