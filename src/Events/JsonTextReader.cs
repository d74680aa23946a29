namespace Events
{
    /// <summary>
    /// Reads a JSON text one character at a time: A() peeks, a() reads; both give -1 at the end.
    /// </summary>
    public class JsonTextReader
    {
        private readonly string text;
        private int position;

        public JsonTextReader(string text)
        {
            this.text = text ?? string.Empty;
        }

        public int A()
        {
            return position < text.Length ? text[position] : -1;
        }

        public int a()
        {
            return position < text.Length ? text[position++] : -1;
        }
    }
}
