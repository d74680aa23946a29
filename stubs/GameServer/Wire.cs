// Stands in for the game's server: one command exchange in the client's wire format (see J.DigaCommandSender), and the JSON files that keep the stored data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

namespace GameServer {
    /// <summary>
    /// Error codes as the client's i.GhostData.ErrorCodes numbers them.
    /// </summary>
    public enum ErrorCode {
        OK = 0,
        UNKNOWN = 1,
        INVALIDPARAMETER = 2,
        INVALIDLOGIN = 3,
        INVALIDVERSION = 4,
        INVALIDCREDIT = 5,
        GROUP_EXISTS = 6,
        DUEL_MAX_CHALLENGES = 7,
        DUEL_MULTIPLE_ACCEPT = 8
    }

    public delegate void Handler(Call call, Reply reply);

    /// <summary>
    /// One posted command: its form fields, the session token and the account that token belongs to.
    /// </summary>
    public class Call {
        public string Command;
        public Dictionary<string, string> Form;
        public string Session;
        public Account Account;

        public Call(string command, Dictionary<string, string> form) {
            Command = command;
            Form = form;
        }

        public bool Has(string key) {
            return Form.ContainsKey(key);
        }

        public string Text(string key) {
            string value;
            return Form.TryGetValue(key, out value) ? value : string.Empty;
        }

        public int Int(string key) {
            int value;
            return int.TryParse(Text(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        public long Long(string key) {
            long value;
            return long.TryParse(Text(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0L;
        }

        public bool Bool(string key) {
            return Text(key) == "1";
        }

        public static Dictionary<string, string> ParseForm(string body) {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string part in (body ?? string.Empty).Split('&')) {
                if (part.Length == 0) {
                    continue;
                }
                int eq = part.IndexOf('=');
                string key = WebUtility.UrlDecode(eq < 0 ? part : part.Substring(0, eq));
                string value = eq < 0 ? string.Empty : WebUtility.UrlDecode(part.Substring(eq + 1));
                form[key] = value;
            }
            return form;
        }
    }

    /// <summary>
    /// The answer: "error=", optional "message=" and "session=", then the results in order, each
    /// value percent-encoded.
    /// </summary>
    public class Reply {
        public ErrorCode Error = ErrorCode.OK;
        public string Message;
        public string Session;
        public readonly List<KeyValuePair<string, string>> Results = new List<KeyValuePair<string, string>>();

        public void Add(string key, string value) {
            Results.Add(new KeyValuePair<string, string>(key, value ?? string.Empty));
        }

        public void Add(string key, long value) {
            Add(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void Add(string key, bool value) {
            Add(key, value ? "1" : "0");
        }

        public void Fail(ErrorCode code, string message) {
            Error = code;
            Message = message;
            Results.Clear();
        }

        public string Render() {
            StringBuilder text = new StringBuilder();
            text.Append("error=").Append(((int)Error).ToString(CultureInfo.InvariantCulture)).Append('\n');
            if (!string.IsNullOrEmpty(Message)) {
                text.Append("message=").Append(Uri.EscapeDataString(Message)).Append('\n');
            }
            if (!string.IsNullOrEmpty(Session)) {
                text.Append("session=").Append(Uri.EscapeDataString(Session)).Append('\n');
            }
            foreach (KeyValuePair<string, string> result in Results) {
                text.Append(result.Key).Append('=').Append(Uri.EscapeDataString(result.Value)).Append('\n');
            }
            return text.ToString();
        }
    }

    /// <summary>
    /// Lists inside a result value are tuples "(a,b,c)(d,e,f)"; fields may not hold ',', '(' or ')'.
    /// </summary>
    public static class Tuples {
        public static string Field(object value) {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
            return text.Replace(",", " ").Replace("(", " ").Replace(")", " ");
        }

        public static string Make(params object[] fields) {
            StringBuilder text = new StringBuilder("(");
            for (int i = 0; i < fields.Length; i++) {
                if (i > 0) {
                    text.Append(',');
                }
                text.Append(Field(fields[i]));
            }
            return text.Append(')').ToString();
        }

        /// <summary>
        /// The fields of each "(...)" group in l.
        /// </summary>
        public static List<string[]> Parse(string l) {
            List<string[]> list = new List<string[]>();
            int pos = 0;
            while (l != null && pos < l.Length) {
                int start = l.IndexOf('(', pos);
                int end = start < 0 ? -1 : l.IndexOf(')', start);
                if (end < 0) {
                    break;
                }
                list.Add(l.Substring(start + 1, end - start - 1).Split(','));
                pos = end + 1;
            }
            return list;
        }

        public static int Int(string[] fields, int index) {
            int value;
            return index < fields.Length && int.TryParse(fields[index], NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }

    /// <summary>
    /// Reads and writes one area's data as a JSON file in the data folder.
    /// </summary>
    public static class JsonFile {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        public static T Load<T>(string folder, string name) where T : new() {
            string path = Path.Combine(folder, name);
            if (!File.Exists(path)) {
                return new T();
            }
            return JsonSerializer.Deserialize<T>(File.ReadAllText(path), Options) ?? new T();
        }

        public static void Save<T>(string folder, string name, T value) {
            string path = Path.Combine(folder, name);
            string temp = path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(value, Options));
            File.Move(temp, path, true);
        }

        public static long NowMs() {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
