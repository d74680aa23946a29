// Stands in for the Facebook SDK's Facebook.MiniJSON.Json (JSON text to plain objects), handed on to System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace Facebook.MiniJSON {
    public static class Json {
        /// <summary>
        /// Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, whole numbers
        /// long, other numbers double. Null or malformed text gives null.
        /// </summary>
        public static object Deserialize(string json) {
            if (json == null) {
                return null;
            }
            try {
                using (JsonDocument document = JsonDocument.Parse(json)) {
                    return Convert(document.RootElement);
                }
            } catch (JsonException) {
                return null;
            }
        }

        private static object Convert(JsonElement element) {
            switch (element.ValueKind) {
            case JsonValueKind.Object:
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                foreach (JsonProperty property in element.EnumerateObject()) {
                    dictionary[property.Name] = Convert(property.Value);
                }
                return dictionary;
            case JsonValueKind.Array:
                List<object> list = new List<object>();
                foreach (JsonElement item in element.EnumerateArray()) {
                    list.Add(Convert(item));
                }
                return list;
            case JsonValueKind.String:
                return element.GetString();
            case JsonValueKind.Number:
                long whole;
                // Only whole numbers that fit a long come back as long. An exponent form such as
                // 1e3, or a value beyond long's range, comes back here as a double, whereas
                // MiniJSON reads any number token without a dot as a long and gives 0 when it
                // can't parse it.
                if (element.TryGetInt64(out whole)) {
                    return whole;
                }
                return element.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                return null;
            }
        }
    }
}
