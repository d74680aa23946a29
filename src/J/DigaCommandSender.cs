using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Client;
using i;
using Startup;
using UnityEngine;

namespace J {
    /*
     * Wire format of the game server (one HTTP exchange per command, commands of a list are sent
     * one after the other, in list order):
     *
     *   Request:  HTTP POST to the server address (AppSettings.b(index); "http://" is prepended when
     *             the address has no scheme), body application/x-www-form-urlencoded (WWWForm):
     *               cmd=<command name>            e.g. "login", "creategroup", "findplayers"
     *               session=<token>               the token of the last answer that carried one
     *                                             (sent only when there is one)
     *               fbgame=<0|1>                  the edition is the Facebook game
     *               <param>=<value>               the command's parameters in the order added;
     *                                             ints/longs in invariant culture, bools as 0/1
     *             The login (A(true)) is command "login" with user, password, language, edition,
     *             version, fbtoken, deviceid, logintype.
     *
     *   Response: HTTP 200, body text/plain, one "key=value" per line ('\n'; '\r' ignored), the
     *             value percent-encoded as by Uri.EscapeDataString; empty lines are skipped:
     *               error=<int>                   required; 0 = ERROR_OK, else GhostData.ErrorCodes
     *               message=<text>                optional error text (GhostData.B())
     *               session=<token>               optional; the sender keeps it for later requests
     *               showagb=<0|1>                 optional, login only: the terms must be shown
     *               <key>=<value>                 the results, in order (GhostData.GetResult by
     *                                             index or by key; list results use keys "0","1"..)
     *             A list inside a result value is written as tuples "(a,b,c)(d,e,f)" (see
     *             Client.TupleTokenizer).
     *
     * Failures are raised to the callback's state as events:
     *   ConnectFailedEvent   no answer before the connection was ever established (connect failed)
     *   ConnectionLostEvent  no answer (or an HTTP error status) later; F() is true and b() resends
     *   InvalidAnswerEvent   an answer without "error=" line (the connection is unusable)
     *   LoginRefusedEvent    the login was refused: its message and error code
     * A successful login raises Client.LoginSuccessMessage. Each answered command is parsed and
     * handed to its owner (GhostData.asl, else the callback's state) through OnChildRemoved(object).
     */
    /// <summary>
    /// Connection to the game server: logs in (or opens anonymously) and sends command lists.
    /// </summary>
    public class DigaCommandSender : IDigaCommand {
        private static int lastId;

        /// <summary>Login fields: user name, password, language, edition, version key.</summary>
        public string atJ;
        public string atj;
        public string atn;
        public string atN;
        public string atp;
        /// <summary>Login fields sent as fbtoken, deviceid and logintype.</summary>
        public string atP;
        public string ato;
        public int atO;
        /// <summary>The login answer asks to show the terms (showagb).</summary>
        public bool atK;

        private readonly DigaCallback callback;
        private readonly string url;
        private readonly bool facebookGame;
        private readonly int id;
        private readonly List<GhostData> pending = new List<GhostData>();
        private string session = string.Empty;
        private bool opened;
        private bool loggingIn;
        private bool established;
        private bool interrupted;
        private bool sending;
        private bool disposed;

        /// <summary>
        /// l: receives events and answered commands; m: server address; n: port to use instead of
        /// the address's own (0 keeps it); o: the edition is the Facebook game.
        /// </summary>
        public DigaCommandSender(DigaCallback l, string m, int n, bool o) {
            callback = l;
            url = BuildUrl(m, n);
            facebookGame = o;
            id = ++lastId;
        }

        public string UserName {
            get { return atJ; }
        }

        public string Password {
            get { return atj; }
        }

        /// <summary>
        /// Opens the connection: with l the login is sent first (using the login fields), else the
        /// connection is anonymous.
        /// </summary>
        public void A(bool l) {
            disposed = false;
            opened = true;
            interrupted = false;
            DigaCommandRegistry registry = SceneState.TickGuarded<DigaCommandRegistry>();
            if (registry != null) {
                registry.a(this);
            }
            if (l) {
                loggingIn = true;
                StartSending();
            }
        }

        /// <summary>
        /// Sends every command of the list.
        /// </summary>
        public void A(CommandList l) {
            for (int m = 0; m < l.a(); m++) {
                pending.Add(l.A(m));
            }
            StartSending();
        }

        /// <summary>
        /// Sends one command.
        /// </summary>
        void IDigaCommand.A(GhostData l) {
            pending.Add(l);
            StartSending();
        }

        /// <summary>
        /// The id under which DigaCommandRegistry keeps this connection.
        /// </summary>
        int IDigaCommand.d() {
            return id;
        }

        /// <summary>
        /// Resends the commands left unanswered by an interrupted connection.
        /// </summary>
        public void b() {
            interrupted = false;
            StartSending();
        }

        /// <summary>
        /// True while the connection is open and usable.
        /// </summary>
        public bool C() {
            return opened && !disposed && !interrupted && !loggingIn;
        }

        /// <summary>
        /// True when an interrupted connection has commands that b() can resend.
        /// </summary>
        public bool F() {
            return !disposed && interrupted && (pending.Count > 0 || loggingIn);
        }

        /// <summary>
        /// Closes the connection and drops what was not sent.
        /// </summary>
        public void a() {
            disposed = true;
            opened = false;
            loggingIn = false;
            pending.Clear();
            session = string.Empty;
            DigaCommandRegistry registry = SceneState.TickGuarded<DigaCommandRegistry>();
            if (registry != null) {
                registry.A(id);
            }
        }

        private static string BuildUrl(string l, int m) {
            string address = l ?? string.Empty;
            if (address.IndexOf("://", StringComparison.Ordinal) < 0) {
                address = "http://" + address;
            }
            if (m > 0) {
                UriBuilder builder = new UriBuilder(address);
                builder.Port = m;
                address = builder.Uri.ToString();
            }
            return address;
        }

        private void StartSending() {
            if (sending || disposed || !opened || interrupted) {
                return;
            }
            if (!loggingIn && pending.Count == 0) {
                return;
            }
            sending = true;
            callback.Node.StartCoroutine(Send());
        }

        private IEnumerator Send() {
            while (!disposed && !interrupted && (loggingIn || pending.Count > 0)) {
                GhostData command = loggingIn ? null : pending[0];
                WWWForm form = new WWWForm();
                form.AddField("cmd", command == null ? "login" : command.b());
                if (!string.IsNullOrEmpty(session)) {
                    form.AddField("session", session);
                }
                form.AddField("fbgame", facebookGame ? "1" : "0");
                if (command == null) {
                    form.AddField("user", atJ ?? string.Empty);
                    form.AddField("password", atj ?? string.Empty);
                    form.AddField("language", atn ?? string.Empty);
                    form.AddField("edition", atN ?? string.Empty);
                    form.AddField("version", atp ?? string.Empty);
                    form.AddField("fbtoken", atP ?? string.Empty);
                    form.AddField("deviceid", ato ?? string.Empty);
                    form.AddField("logintype", atO.ToString(CultureInfo.InvariantCulture));
                } else {
                    foreach (KeyValuePair<string, string> parameter in command.GetParameters()) {
                        form.AddField(parameter.Key, parameter.Value);
                    }
                }
                WWW www = new WWW(url, form);
                yield return www;
                if (disposed) {
                    break;
                }
                if (!string.IsNullOrEmpty(www.error)) {
                    Core.Logger.Log(LogCat.NETWORK, "DigaCommandSender: " + url + ": " + www.error);
                    interrupted = true;
                    sending = false;
                    if (established) {
                        callback.A(new ConnectionLostEvent());
                    } else {
                        callback.A(new ConnectFailedEvent());
                    }
                    yield break;
                }
                GhostData.ErrorCodes code;
                string message;
                List<KeyValuePair<string, string>> results;
                if (!Parse(www.text, out code, out message, out results)) {
                    interrupted = true;
                    sending = false;
                    pending.Clear();
                    loggingIn = false;
                    callback.A(new InvalidAnswerEvent());
                    yield break;
                }
                established = true;
                if (command == null) {
                    loggingIn = false;
                    if (code != GhostData.ErrorCodes.ERROR_OK) {
                        opened = false;
                        sending = false;
                        pending.Clear();
                        callback.A(new LoginRefusedEvent(message, code));
                        yield break;
                    }
                    atK = Find(results, "showagb") == "1";
                    callback.A(new LoginSuccessMessage());
                    continue;
                }
                pending.RemoveAt(0);
                command.SetResponse(code, message, results);
                command.ParseResponse();
                RegisterCommand register = command as RegisterCommand;
                if (register != null && !command.E()) {
                    atJ = register.Data.NicknameNew;
                    atj = register.Data.PasswordNew;
                }
                callback.B(command);
            }
            sending = false;
        }

        private static string Find(List<KeyValuePair<string, string>> l, string m) {
            foreach (KeyValuePair<string, string> result in l) {
                if (result.Key == m) {
                    return result.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Splits an answer into error code, error text and results; false without "error=" line.
        /// The session token is taken over here.
        /// </summary>
        private bool Parse(string l, out GhostData.ErrorCodes m, out string n, out List<KeyValuePair<string, string>> o) {
            m = GhostData.ErrorCodes.ERROR_OK;
            n = string.Empty;
            o = new List<KeyValuePair<string, string>>();
            bool hasError = false;
            foreach (string rawLine in (l ?? string.Empty).Split('\n')) {
                string line = rawLine.TrimEnd('\r');
                if (line.Length == 0) {
                    continue;
                }
                int separator = line.IndexOf('=');
                string key = separator < 0 ? line : line.Substring(0, separator);
                string value = separator < 0 ? string.Empty : Uri.UnescapeDataString(line.Substring(separator + 1));
                if (key == "error") {
                    int errorCode;
                    if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out errorCode)) {
                        return false;
                    }
                    m = (GhostData.ErrorCodes)errorCode;
                    hasError = true;
                } else if (key == "message") {
                    n = value;
                } else if (key == "session") {
                    session = value;
                } else {
                    o.Add(new KeyValuePair<string, string>(key, value));
                }
            }
            return hasError;
        }
    }
}
