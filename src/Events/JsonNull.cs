namespace Events
{
    /// <summary>
    /// The JSON null.
    /// </summary>
    public class JsonNull : IDescribable
    {
        public JsonNull()
        {
        }

        public string Describe()
        {
            return "null";
        }
    }
}
