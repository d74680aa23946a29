// The game's own class: JsonNull (missing from the first commit, written from its callers).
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
