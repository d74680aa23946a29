using System.Globalization;

namespace Events
{
    /// <summary>
    /// A JSON number, written with invariant culture.
    /// </summary>
    public class JsonNumber : IDescribable
    {
        public readonly double Value;

        public JsonNumber(double value)
        {
            Value = value;
        }

        public string Describe()
        {
            // NaN and infinity have no JSON form
            if (double.IsNaN(Value) || double.IsInfinity(Value))
            {
                return "null";
            }
            return Value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
