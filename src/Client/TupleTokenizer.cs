namespace Client {
    /// <summary>
    /// Splits a result value of the form "(a,b)(c,d)" into its tuples "(a,b)" and "(c,d)";
    /// parentheses may nest, text between tuples is skipped.
    /// </summary>
    public class TupleTokenizer {
        private readonly string text;
        private int position;
        private string current;

        public TupleTokenizer(ref string l) {
            text = l ?? string.Empty;
        }

        /// <summary>
        /// Moves to the next tuple; false when there is none.
        /// </summary>
        public bool Next() {
            int start = text.IndexOf('(', position);
            if (start < 0) {
                current = null;
                position = text.Length;
                return false;
            }
            int depth = 0;
            for (int i = start; i < text.Length; i++) {
                if (text[i] == '(') {
                    depth++;
                } else if (text[i] == ')') {
                    depth--;
                    if (depth == 0) {
                        current = text.Substring(start, i - start + 1);
                        position = i + 1;
                        return true;
                    }
                }
            }
            current = null;
            position = text.Length;
            return false;
        }

        /// <summary>
        /// The tuple found by the last Next(), parentheses included.
        /// </summary>
        public string Current() {
            return current;
        }

        /// <summary>
        /// The comma separated fields of a tuple "(a,b,c)" (the parentheses are optional).
        /// </summary>
        public static string[] Fields(string l) {
            if (l.Length >= 2 && l[0] == '(' && l[l.Length - 1] == ')') {
                l = l.Substring(1, l.Length - 2);
            }
            return l.Split(',');
        }
    }
}
