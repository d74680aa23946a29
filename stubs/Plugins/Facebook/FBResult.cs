// Stands in for the Facebook SDK's result types: FBResult, FacebookDelegate and HttpMethod.
namespace Facebook {
    public delegate void FacebookDelegate(FBResult result);

    public enum HttpMethod {
        GET,
        POST
    }

    public class FBResult {
        public FBResult(string text, string error = null) {
            Text = text;
            Error = error;
        }

        /// <summary>The JSON answer; null when the call failed.</summary>
        public string Text { get; private set; }

        /// <summary>Null on success.</summary>
        public string Error { get; private set; }
    }
}
