using System.Globalization;

namespace Events
{
    public static class JsonText
    {
        /// <summary>
        /// True for the digits 0 to 9.
        /// </summary>
        public static bool a(char c)
        {
            return c >= '0' && c <= '9';
        }

        /// <summary>
        /// The number in the text (invariant culture); text that is no number gives 0.
        /// </summary>
        public static double B(string text)
        {
            double value;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            UnityEngine.Debug.LogError("malformed json: bad number '" + text + "'");
            return 0.0;
        }
    }
}
