using System;
using System.Collections.Generic;
using System.Globalization;
using Startup;

namespace i {
    /// <summary>
    /// One command for the game server: a command name, its parameters and, once answered, the
    /// server's error code, error text and result values. Subclasses add their parameters in the
    /// constructor and read the results in ParseResponse. The wire format is described at the top
    /// of J.DigaCommandSender.
    /// </summary>
    public class GhostData {
        /// <summary>
        /// Error codes the server answers with; ERROR_OK means success.
        /// </summary>
        public enum ErrorCodes {
            ERROR_OK = 0,
            ERROR_UNKNOWN = 1,
            ERROR_INVALIDPARAMETER = 2,
            ERROR_INVALIDLOGIN = 3,
            ERROR_INVALIDVERSION = 4,
            ERROR_INVALIDCREDIT = 5,
            ERROR_GROUP_EXISTS = 6,
            ERROR_DUEL_MAX_CHALLENGES = 7,
            ERROR_DUEL_MULTIPLE_ACCEPT = 8
        }

        /// <summary>
        /// The state that receives the answered command through OnChildRemoved(object).
        /// </summary>
        public SceneState asl;

        private readonly string commandName;
        private readonly List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> results = new List<KeyValuePair<string, string>>();
        private ErrorCodes errorCode = ErrorCodes.ERROR_OK;
        private string errorText = string.Empty;

        public GhostData(SceneState l, string m) {
            asl = l;
            commandName = m;
        }

        /// <summary>
        /// The command name sent as "cmd".
        /// </summary>
        public string b() {
            return commandName;
        }

        /// <summary>
        /// The error code of the answer.
        /// </summary>
        public ErrorCodes a() {
            return errorCode;
        }

        /// <summary>
        /// The error text of the answer; empty when there is none.
        /// </summary>
        public string B() {
            return errorText;
        }

        /// <summary>
        /// True when the answer carries an error code other than ERROR_OK.
        /// </summary>
        public bool E() {
            return HasError();
        }

        public bool HasError() {
            return errorCode != ErrorCodes.ERROR_OK;
        }

        public ErrorCodes GetErrorCode() {
            return errorCode;
        }

        public void SetErrorCode(ErrorCodes l) {
            errorCode = l;
        }

        public List<KeyValuePair<string, string>> GetParameters() {
            return parameters;
        }

        protected void AddParameter(string l, string m) {
            parameters.Add(new KeyValuePair<string, string>(l, m ?? string.Empty));
        }

        protected void AddParameter(string l, int m) {
            AddParameter(l, m.ToString(CultureInfo.InvariantCulture));
        }

        protected void AddParameter(string l, long m) {
            AddParameter(l, m.ToString(CultureInfo.InvariantCulture));
        }

        protected void AddParameter(string l, bool m) {
            AddParameter(l, m ? "1" : "0");
        }

        /// <summary>
        /// Stores the answer before ParseResponse runs: error code, error text and the result
        /// values in the order the server sent them.
        /// </summary>
        public void SetResponse(ErrorCodes l, string m, List<KeyValuePair<string, string>> n) {
            errorCode = l;
            errorText = m ?? string.Empty;
            results.Clear();
            if (n != null) {
                results.AddRange(n);
            }
        }

        /// <summary>
        /// Reads the results of the answer; the return value is the subclass's own report.
        /// </summary>
        public virtual bool ParseResponse() {
            return !HasError();
        }

        public int GetResultCount() {
            return results.Count;
        }

        public bool GetResult(int l, out string m) {
            if (l < 0 || l >= results.Count) {
                m = null;
                return false;
            }
            m = results[l].Value;
            return true;
        }

        public bool GetResult(string l, out string m) {
            foreach (KeyValuePair<string, string> result in results) {
                if (result.Key == l) {
                    m = result.Value;
                    return true;
                }
            }
            m = null;
            return false;
        }

        public bool GetResult(string l, out int m) {
            string s;
            m = 0;
            return GetResult(l, out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out m);
        }

        public bool GetResult(string l, out long m) {
            string s;
            m = 0L;
            return GetResult(l, out s) && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out m);
        }

        public bool GetResult(string l, out float m) {
            string s;
            m = 0f;
            return GetResult(l, out s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out m);
        }

        public bool GetResult(string l, out bool m) {
            string s;
            m = false;
            if (!GetResult(l, out s)) {
                return false;
            }
            m = s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
            return true;
        }

        public override string ToString() {
            return GetType().Name + "(" + commandName + ")";
        }
    }
}
