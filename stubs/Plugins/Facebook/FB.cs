// Stands in for the Facebook SDK's FB class (init, login, Graph API, app requests, install and app events, canvas pay). No Facebook service is reachable: a login signs in to FB.LoginUser (the start program's Facebook setting) or is cancelled. Graph answers come on the next frame.
using System;
using System.Collections.Generic;
using System.Text.Json;
using Facebook;
using UnityEngine;

public static class FB {
    /// <summary>
    /// The account a login signs in to, as the start program's Facebook setting names it. Null
    /// (the default) means there is no Facebook service, so every login ends as cancelled and the
    /// user stays logged out.
    /// </summary>
    public static TestUser LoginUser;

    private static string appId;
    private static TestUser user;
    private static int lastObjectId;

    public static bool IsLoggedIn {
        get { return user != null; }
    }

    public static void Init(Action onInitComplete, string appId, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests) {
        FB.appId = appId;
        if (onInitComplete != null) {
            onInitComplete();
        }
    }

    /// <summary>Signs in to LoginUser; without one the dialog counts as cancelled.</summary>
    public static void Login(string scope, FacebookDelegate callback) {
        user = LoginUser;
        Dictionary<string, object> answer = new Dictionary<string, object>();
        answer["is_logged_in"] = user != null;
        answer["user_id"] = user != null ? user.Id : string.Empty;
        if (user == null) {
            answer["cancelled"] = true;
        } else {
            answer["access_token"] = appId + "|" + user.Id;
            answer["granted_scopes"] = scope;
        }
        Reply(callback, answer);
    }

    public static void Logout() {
        user = null;
    }

    /// <summary>
    /// Answers the Graph paths from the logged-in user: "me", "me/friends" (with an optional
    /// "?fields=" list), and posts to "me/photos" or "&lt;id&gt;/feed" for the user or a friend.
    /// A URL is an object id too: its public Open Graph object is read from the page's meta tags.
    /// </summary>
    public static void API(string query, HttpMethod method, FacebookDelegate callback, WWWForm formData = null) {
        callback = Later(callback);
        if (method == HttpMethod.GET && (query.StartsWith("http://") || query.StartsWith("https://"))) {
            Dictionary<string, object> page = OpenGraphObject(query);
            if (page == null) {
                Fail(callback, "(#803) Some of the aliases you requested do not exist: " + query);
            } else {
                Reply(callback, page);
            }
            return;
        }
        if (user == null) {
            Fail(callback, "An active access token must be used to query information about the current user.");
            return;
        }
        string path = query;
        string[] fields = null;
        int questionMark = query.IndexOf('?');
        if (questionMark >= 0) {
            path = query.Substring(0, questionMark);
            foreach (string parameter in query.Substring(questionMark + 1).Split('&')) {
                if (parameter.StartsWith("fields=")) {
                    fields = parameter.Substring("fields=".Length).Split(',');
                }
            }
        }
        if (method == HttpMethod.GET && path == "me") {
            Dictionary<string, object> me = new Dictionary<string, object>();
            me["id"] = user.Id;
            me["name"] = user.Name;
            if (!string.IsNullOrEmpty(user.Email)) {
                me["email"] = user.Email;
            }
            Reply(callback, me);
            return;
        }
        if (method == HttpMethod.GET && path == "me/friends") {
            List<object> data = new List<object>();
            foreach (TestUser friend in user.Friends) {
                Dictionary<string, object> entry = new Dictionary<string, object>();
                foreach (string field in fields ?? new[] { "id", "name" }) {
                    if (field == "id") {
                        entry["id"] = friend.Id;
                    } else if (field == "name") {
                        entry["name"] = friend.Name;
                    } else if (field == "installed") {
                        entry["installed"] = friend.Installed;
                    }
                }
                data.Add(entry);
            }
            Dictionary<string, object> answer = new Dictionary<string, object>();
            answer["data"] = data;
            Reply(callback, answer);
            return;
        }
        if (method == HttpMethod.POST && (path == "me/photos" || path.EndsWith("/feed"))) {
            string owner = path.Substring(0, path.IndexOf('/'));
            if (owner == "me") {
                owner = user.Id;
            }
            if (owner != user.Id && user.Friends.Find(f => f.Id == owner) == null) {
                Fail(callback, "(#100) Unknown profile " + owner);
                return;
            }
            Dictionary<string, object> posted = new Dictionary<string, object>();
            posted["id"] = owner + "_" + (++lastObjectId);
            Reply(callback, posted);
            return;
        }
        Fail(callback, "Unsupported " + method + " request: " + query);
    }

    /// <summary>The request dialog sends to all of the user's friends; with none it is cancelled.</summary>
    public static void AppRequest(string message, string title, FacebookDelegate callback) {
        if (user == null) {
            Fail(callback, "not logged in");
            return;
        }
        Dictionary<string, object> answer = new Dictionary<string, object>();
        if (user.Friends.Count == 0) {
            answer["cancelled"] = true;
        } else {
            List<object> to = new List<object>();
            foreach (TestUser friend in user.Friends) {
                to.Add(friend.Id);
            }
            answer["request"] = (++lastObjectId).ToString();
            answer["to"] = to;
        }
        Reply(callback, answer);
    }

    public static void PublishInstall(FacebookDelegate callback) {
        Fail(callback, "no Facebook service reachable to publish the install of app " + appId);
    }

    /// <summary>
    /// The object a page describes (og:title, og:description, og:url, product:price:amount and
    /// product:price:currency meta tags), as the Graph API gives it; null when the page can't be read.
    /// </summary>
    private static Dictionary<string, object> OpenGraphObject(string url) {
        string html;
        try {
            using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient()) {
                client.Timeout = TimeSpan.FromSeconds(5);
                html = client.GetStringAsync(url).GetAwaiter().GetResult();
            }
        } catch (Exception) {
            return null;
        }
        Dictionary<string, string> tags = new Dictionary<string, string>();
        foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(html, "<meta\\s+property=\"([^\"]+)\"\\s+content=\"([^\"]*)\"")) {
            tags[match.Groups[1].Value] = System.Net.WebUtility.HtmlDecode(match.Groups[2].Value);
        }
        if (!tags.ContainsKey("og:title")) {
            return null;
        }
        Dictionary<string, object> answer = new Dictionary<string, object>();
        answer["id"] = url;
        answer["url"] = tags.ContainsKey("og:url") ? tags["og:url"] : url;
        answer["type"] = tags.ContainsKey("og:type") ? tags["og:type"] : "website";
        answer["title"] = tags["og:title"];
        answer["description"] = tags.ContainsKey("og:description") ? tags["og:description"] : string.Empty;
        if (tags.ContainsKey("product:price:amount")) {
            Dictionary<string, object> price = new Dictionary<string, object>();
            price["amount"] = double.Parse(tags["product:price:amount"], System.Globalization.CultureInfo.InvariantCulture);
            price["currency"] = tags.ContainsKey("product:price:currency") ? tags["product:price:currency"] : "USD";
            Dictionary<string, object> data = new Dictionary<string, object>();
            data["price"] = new List<object> { price };
            answer["data"] = data;
        }
        return answer;
    }

    /// <summary>
    /// A Graph request goes over HTTP, so its answer reaches the callback on a later frame (the
    /// bridge component's next Update), never inside the call.
    /// </summary>
    private static FacebookDelegate Later(FacebookDelegate callback) {
        if (callback == null) {
            return null;
        }
        return result => FBComponentFactory.GetComponent<Bridge>().Pending.Add(() => callback(result));
    }

    private class Bridge : MonoBehaviour {
        public readonly List<Action> Pending = new List<Action>();

        private void Update() {
            List<Action> due = new List<Action>(Pending);
            Pending.Clear();
            foreach (Action answer in due) {
                answer();
            }
        }
    }

    private static void Reply(FacebookDelegate callback, Dictionary<string, object> answer) {
        if (callback != null) {
            callback(new FBResult(JsonSerializer.Serialize(answer)));
        }
    }

    private static void Fail(FacebookDelegate callback, string error) {
        if (callback != null) {
            callback(new FBResult(null, error));
        }
    }

    public class TestUser {
        public string Id;
        public string Name;
        public string Email;
        /// <summary>Whether this user, as a friend, has the game installed.</summary>
        public bool Installed;
        public List<TestUser> Friends = new List<TestUser>();
    }

    public static class AppEvents {
        /// <summary>There is no analytics service behind it: the event is only written to the log.</summary>
        public static void LogEvent(string logEvent, float valueToSum, Dictionary<string, object> parameters) {
            Debug.Log("Facebook app event " + logEvent + " (" + valueToSum + ", " + (parameters == null ? 0 : parameters.Count) + " parameters)");
        }
    }

    /// <summary>Canvas payments.</summary>
    public static class B {
        /// <summary>Pay: no payment is ever taken, so every order ends unpaid.</summary>
        public static void A(string product, string action, int quantity, int? quantityMin, int? quantityMax, string requestId, string pricepointId, string testCurrency, FacebookDelegate callback) {
            Fail(callback, "order of " + quantity + " x " + product + " (" + action + ") not paid: no payment service");
        }
    }

    /// <summary>Base of the SDK's per-platform loader components.</summary>
    public abstract class FacebookComponent : MonoBehaviour {
        protected abstract IFacebook fb { get; }
    }
}
