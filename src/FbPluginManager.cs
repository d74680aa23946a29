/*
 * Runs the Facebook SDK through string-named commands. Call dispatches a command name and its
 * arguments. Each operation either starts a login first, passing a LoginHandler whose success
 * action re-runs the same operation, or issues an FB API or dialog request. Every path ends in
 * Callback, which splits a semicolon-separated result into ReturnParams and removes this state.
 * The first element of that result is the command name or "general", followed by values. Callers
 * poll the result through HasReturnParams. Init completion marks Initialized and records the
 * install in the user config once.
 */
using UnityEngine;
using Facebook;
using Facebook.MiniJSON;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using Startup;
using App.Gameplay;

public class FbPluginManager : SceneState {

    public bool Initialized { get; private set; }
    /// <summary>
    /// Result of the last finished command, split on ';'. It is null from the start of each Call
    /// until that command's callback fires.
    /// </summary>
    public string[] ReturnParams = null;

    private string appId;

    public ScreenShotData ScreenShot;

	/// <summary>
	/// A name that matches no case only clears ReturnParams, so no result ever arrives for it.
	/// </summary>
	public void Call(string methodName, params string[] args)
    {
		// Before init completes, every other call reports "general;error" through Error and
		// returns without running the command.
		if (methodName != "init" && !Initialized) {
			Error("FbPluginManager not initialized.");
			return;
		}
        // Cleared here so HasReturnParams reports false until this command's own result arrives.
        ReturnParams = null;
        Core.Logger.L(LogCat.PLUGINS, "FBPluginManager Call: " + methodName);

        switch (methodName) 
        {
        case "init":
			{
				// With no app id, init is skipped silently: Initialized stays false and no result
				// is produced.
				if (args.Length > 0 && !string.IsNullOrEmpty(args[0]))
				{
					appId = args[0];

                    Core.Logger.L(LogCat.PLUGINS, "Trying to initialize FB Plugin with app id: " + appId);

					// OnInitComplete is passed as the completion callback; it is what sets
					// Initialized.
					FB.Init( OnInitComplete, appId, true, true, true, false, true);
				}
                break;
			}
        case "login":
            {
                ForceLogin();
                break;
            }
        case "logout":
            {
                FB.Logout();
                // Logout answers at once with "logout" and does not wait on the SDK.
                Callback("logout");
                break;
            }
        case "getUserInfo":
            {
                GetUserInfo();
                break;
            }
		case "getFriends":
			{
				GetFriends();
				break;
			}
		case "getAppFriends":
			{
				GetAppFriends();
				break;
			}
        case "post":
            {
                SendPost(args);
                break;
            }
        case "recommendApp":
            {
                SendRecommandApp(args);
                break;
            }
        case "inviteFriends":
            {
                InviteFriends(args);
                break;
            }
        case "postScreenShot":
            {
                PostScreenShot(args);
                break;
            }
        }
    }

    /// <summary>
    /// Splits the message on ';', so "getAppFriends;1;2" becomes ["getAppFriends","1","2"]. A null
    /// or empty message leaves ReturnParams as it was, which is null after Call. The state then
    /// removes itself if it is active.
    /// </summary>
    protected virtual void Callback(string message)
    {
		if (!string.IsNullOrEmpty(message)) {
			ReturnParams = message.Split(';');
		}
		if(IsActive())
		{
        	RemoveSelf();
		}
    }

	/// <summary>
	/// Logging out first means Login never takes its already-logged-in early return, so the user
	/// always goes through a fresh login.
	/// </summary>
	public void ForceLogin()
	{
		if (FB.IsLoggedIn) {
			FB.Logout();
		}
		Login();
	}

    /// <summary>
    /// For each known name, callback gets a fixed response in the same ';' format that Callback
    /// splits. Unknown names leave it empty, and the method returns null in every case.
    /// </summary>
    protected string ForgeCall(string methodName, out string callback, params string[] args)
    {
        callback = "";
        switch(methodName)
        {
            case "getUserInfo":
            {
                callback = "getUserInfo;100000000000001;Sample User1;sample.user@mail.example";
                return null;
            }
            case "getFriends":
            {
                callback = "getFriends;100000000000001;Sample User1;100000000000002;Sample User2;100000000000003;Sample User3;100000000000010;Test01;100000000000011;Test02;100000000000012;Test03;100000000000013;Test04;100000000000014;Test05;100000000000015;Test06;100000000000016;Test07;100000000000017;Test08;100000000000018;Test09;100000000000019;Test10";
                return null;
            }
            case "getAppFriends":
            {
                callback = "getAppFriends;100000000000001;100000000000002;100000000000003";
                return null;
            }
            case "post":
            {
                callback = "post";
                return null;
            }
            case "recommendApp":
            {
                callback = "recommendApp";
                return null;
            }
            case "inviteFriends":
            {
                callback = "inviteFriends";
                return null;
            }
            case "logout":
            {
                callback = "logout";
                return null;
            }	
            case "login":
            {
                callback = "login";
                return null;
            }	
        }
        return null;
    }

	public bool HasReturnParams()
	{
		return ReturnParams != null && ReturnParams.Length > 0;
	}

    /// <summary>
    /// Returns true when a login was started; the caller must then return and let the handler
    /// resume it. Returns false when already logged in, so the caller proceeds. Missing handlers
    /// default to LoginCallback, which reports "login", and to Error.
    /// </summary>
    protected bool Login(LoginHandler handler = null)
    {
        Core.Logger.L(LogCat.PLUGINS, "Login to Fb");
        if (FB.IsLoggedIn)
        {
            return false;
        }
		if(handler == null)
		{
			handler = new LoginHandler();
		}
		if(handler.successHandler == null)
		{
			handler.successHandler = LoginCallback;
		}
		if(handler.errorHandler == null)
		{
			handler.errorHandler = Error;
		}
        // Permission scopes requested from the user; the post and friends commands rely on them.
        FB.Login("email,publish_actions,user_friends,read_friendlists", handler.HandleLoginResult);
        return true;
    }

    public void PostScreenShot(string[] args)
    {
        Core.Logger.L(LogCat.PLUGINS, "PostScreenShot");
        // ScreenShot must be assigned before the postScreenShot command, otherwise the command
        // fails with "general;facebook-error".
        if (args == null || args.Length <= 0 || ScreenShot == null)
        {
            Callback("general;facebook-error");
            return;
        }
        // After a login, the lambda re-enters with the same args. ScreenShot is still held at that
        // point because it is only cleared once the post is sent.
        if(Login(new LoginHandler { successHandler = () => PostScreenShot(args) }))
        {
            return;
        }

        if(ScreenShot != null)
        {
            Core.Logger.L(LogCat.PLUGINS, "posting screenshot: " + args[0]);
            // args[0] must be a JSON object with a "message" key. The dictionary indexer throws if
            // the key is absent.
            var someParams = (Dictionary<string, object>) Json.Deserialize(args[0]);
            var form = new WWWForm();

            form.AddBinaryData("image", ScreenShot.ImageBytes, ScreenShot.FileName);
            form.AddField("message", (string) someParams["message"]);
            FB.API("me/photos", HttpMethod.POST, CallbackPostWithScreenShot, form);
            // Cleared after sending, so a repeated postScreenShot without a new screenshot reports
            // "general;facebook-error".
            ScreenShot = null;
        }
    }

    /// <summary>
    /// Iterates ReturnParams directly, so call it only when HasReturnParams is true.
    /// </summary>
    public void PrintParams()
    {
        var s = string.Empty;
        foreach (var ss in ReturnParams)
        {
            s += ss + " ";
        }
        Core.Logger.L(LogCat.PLUGINS, "return params: " + s);
    }

	/// <summary>
	/// The "FB-Install" entry is saved before publishing. Once it exists, later calls return at
	/// once, even if the earlier publish failed.
	/// </summary>
	public void TrackInstall()
	{
		string installId = "FB-Install";
        var xmlConfig = SceneState.GetService<UserConfigStore>().GetConfig();
		var entry = xmlConfig.Tracking.Find(e => e.Id.Equals(installId));
		if (entry != null) {
			return;
		}
		entry = new Magic.Game.Common.User.TrackingEntry();
		entry.Id = installId;
		entry.Value = 1;
		xmlConfig.Tracking.Add(entry);
		SceneState.GetService<UserConfigStore>().SaveConfig();
		Core.Logger.L(LogCat.PLUGINS, "FB tracked event: " + installId);

		FB.PublishInstall(CallbackPublishInstall);
	}

	public void CallbackPublishInstall(FBResult result)
	{
		Core.Logger.L(LogCat.PLUGINS, "FB published install with result: " + result.Text);
	}

	/// <summary>
	/// Uses the same once-only pattern as TrackInstall, keyed "FB-" + eventName, so "Level" is
	/// stored as "FB-Level". The event is logged with value 0 and no parameters.
	/// </summary>
	public void TrackEventOnce(string eventName)
	{
		string trackingId = "FB-" + eventName;
        var xmlConfig = SceneState.GetService<UserConfigStore>().GetConfig();
		var entry = xmlConfig.Tracking.Find (e => e.Id.Equals (trackingId));
		if (entry != null) {
			return;
		}
		entry = new Magic.Game.Common.User.TrackingEntry();
		entry.Id = trackingId;
		entry.Value = 1;
		xmlConfig.Tracking.Add (entry);
		SceneState.GetService<UserConfigStore>().SaveConfig();
		Core.Logger.L(LogCat.PLUGINS, "FB tracked event: " + eventName);

		FB.AppEvents.LogEvent(eventName, 0f, new Dictionary<string, object>());
	}

	/// <summary>
	/// Returns true after reporting "general;error" through Error, telling the caller to stop.
	/// </summary>
	private bool CallbackCheckError(FBResult result)
	{
		if(result.Error != null){
			Error(result.Error);
			return true;
		}
		return false;
	}	

    private void CallbackInviteFriends(FBResult result)
    {
		if(CallbackCheckError(result))
		{
			return;
		}
        Core.Logger.L(LogCat.PLUGINS, "invite friends returned: " + result.Text);
        var response = (Dictionary<string, object>)Json.Deserialize(result.Text);
        // A missing, empty or error response, or one without a "request" key, counts as a cancel
        // rather than an error.
        if (response == null || response.Count <= 0 || !response.ContainsKey("request") || response.ContainsKey("error"))
        {
            Callback("general;cancel");
            return;
        }

        Callback("inviteFriends");
    }

    private void CallbackPost(FBResult result)
    {
		if(CallbackCheckError(result))
		{
			return;
		}
        Core.Logger.DEBUG(LogCat.PLUGINS, "post worked");

        Callback("post");
    }

    private void CallbackPostWithScreenShot(FBResult result)
    {
		if(CallbackCheckError(result))
		{
			return;
		}

        Core.Logger.DEBUG(LogCat.PLUGINS, "screenshot worked");

        Callback("postScreenShot");
    }

    private void CallbackRecommandApp(FBResult result)
    {
		if(CallbackCheckError(result))
		{
			return;
		}

        Core.Logger.DEBUG(LogCat.PLUGINS, "recommendApp worked");

        Callback("recommendApp");
    }

    /// <summary>
    /// The error detail goes only to the log; callers see only "general;error". This method also
    /// fits LoginHandler.OnError, so it serves as the default login error handler.
    /// </summary>
    private void Error(string error)
    {
        Core.Logger.ERROR(LogCat.PLUGINS, "Error: " + error);
		Callback("general;error");
    }

    private void GetAppFriends()
    {
		Core.Logger.L(LogCat.PLUGINS, "GetAppFriends");
        if (Login(new LoginHandler { successHandler = GetAppFriends }))
        {
            return;
        }
		
		Core.Logger.L(LogCat.PLUGINS, "FB.API me/friends?fields=installed");
		FB.API("me/friends?fields=installed,id", HttpMethod.GET, GetAppFriendsCallback);
    }
	
	/// <summary>
	/// Carries the partly built getAppFriends result across paged requests. It is non-null only
	/// while a next page is pending.
	/// </summary>
	private string friendNextCall = null;
	
	private void GetAppFriendsCallback(FBResult result)
	{
		if(CallbackCheckError(result))
		{
			return;
		}
		
		Core.Logger.L(LogCat.PLUGINS, "callback app friends: " + result.Text);
		
		// Taking the value and resetting it here lets the first page start fresh with
		// "getAppFriends" while later pages keep extending it.
		string backResult = friendNextCall;
		friendNextCall = null;
		if (string.IsNullOrEmpty(backResult)) {
			backResult = "getAppFriends";
		}
		
        var returnVal = (Dictionary<string,object>)Json.Deserialize(result.Text);
		if(returnVal.ContainsKey("data"))
		{
			var friends = (List<object>)returnVal["data"];
			foreach(var friend in friends) {
				var f = (Dictionary<string,object>)friend;
				// Only friends with both keys and installed set to true are appended. The others
				// are skipped.
				if (f != null && f.ContainsKey("installed") && f.ContainsKey("id")) {
					bool fInstalled = (bool)f["installed"];
					if (fInstalled) {
						backResult += ";";
						backResult += (string)f["id"];
					}
				}
			}
		}
		
		if(returnVal.ContainsKey("paging")) {
			Dictionary<string, object> pagingEntry = (Dictionary<string, object>)returnVal["paging"];
			if(pagingEntry.ContainsKey("next")) {
                string nextCall = (string)pagingEntry["next"];
				string graphUrl = "https://graph.facebook.com/";
				// The paging link is an absolute URL, but FB.API receives a path relative to the
				// graph host, so the prefix is removed.
				if(nextCall.StartsWith(graphUrl)) {
                    nextCall = nextCall.Substring(graphUrl.Length);
				}
				
				// Example: page one yields "getAppFriends;1;2", which is stored here. Page two
				// appends ";3" and has no next link, so Callback receives "getAppFriends;1;2;3".
				friendNextCall = backResult;
				FB.API(nextCall, HttpMethod.GET, GetAppFriendsCallback);
				return;
			}
		}

		Callback(backResult);
	}
	
    private void GetFriends()
    {
		Core.Logger.L(LogCat.PLUGINS, "GetFriends");
        if (Login(new LoginHandler { successHandler = GetFriends }))
        {
            return;
        }

		Core.Logger.L(LogCat.PLUGINS, "FB.API me");
		FB.API("me/friends", HttpMethod.GET, GetFriendsCallback);
    }
	
	private void GetFriendsCallback(FBResult result)
	{
		if(CallbackCheckError(result))
		{
			return;
		}
		
		Core.Logger.L(LogCat.PLUGINS, "callback friends: " + result.Text);
		string backResult = "getFriends";
		
        var returnVal = (Dictionary<string,object>)Json.Deserialize(result.Text);
		if(returnVal.ContainsKey("data"))
		{
			var friends = (List<object>)returnVal["data"];
			foreach(object item in friends)
			{
				var friend = (Dictionary<string, object>)item;
				// Each friend adds an id;name pair, so ReturnParams holds the command name
				// followed by alternating ids and names.
				backResult += ";";
				backResult += (string)friend["id"];
				backResult += ";";
				backResult += (string)friend["name"];
			}
		}
        Callback(backResult);
	}

    private void GetUserInfo()
    {
		Core.Logger.L(LogCat.PLUGINS, "GetUserInfo");
        if (Login(new LoginHandler { successHandler = GetUserInfo }))
        {
            return;
        }

		Core.Logger.L(LogCat.PLUGINS, "FB.API me");
		FB.API("me", HttpMethod.GET, GetUserInfoCallback);
    }
	
	private void GetUserInfoCallback(FBResult result){
		Core.Logger.CONSOLE ("FB result from GetUser" + result.Text);
		if(CallbackCheckError(result))
		{
			return;
		}
        var returnVal = (Dictionary<string,object>)Json.Deserialize(result.Text);
        Core.Logger.L (LogCat.PLUGINS, "FB getUserInfoCallback: " + result.Text);
        string backResult = "getUserInfo;";
        
        // The id and name are read without a key check, unlike email.
        backResult += (string) returnVal["id"];
        backResult += ";";
        backResult += (string) returnVal["name"];
        
        // When email is absent, "; " keeps four fields, and the fourth is a single space. This
        // matches the shape of the getUserInfo response in ForgeCall.
        if(returnVal.ContainsKey("email"))
        {
            backResult += ";";
            backResult += (string) returnVal["email"];
        }
        else
        {
            backResult += "; ";
            Core.Logger.ERROR("FbPluginManager: fb didn't respond with a valid email from the userInfo");
        }

		Callback (backResult);
	}

    private void InviteFriends(string[] args)
    {
        Core.Logger.L(LogCat.PLUGINS, "InviteFriends");
        if (args == null || args.Length <= 0)
        {
            Callback("general;facebook-error");
            return;
        }
        
        if (Login(new LoginHandler { successHandler = () => InviteFriends(args) }))
        {
            return;
        }

        Core.Logger.L(LogCat.PLUGINS, "InviteFriends " + args[0]);
        // args[0] must be a JSON object with "message" and "title" keys.
        var someParams = (Dictionary<string, object>)Json.Deserialize(args[0]);

        string msg = (string)someParams["message"];
        string title = (string)someParams["title"];

        FB.AppRequest(
            message: msg,
            title: title,
            callback: CallbackInviteFriends
        );
    }

    private void LoginCallback()
    {
		Core.Logger.DEBUG(LogCat.PLUGINS, "Login Callback");
        Callback("login");
    }

	/// <summary>
	/// Each init completion attempts TrackInstall, which publishes the install at most once per
	/// saved user config.
	/// </summary>
	private void OnInitComplete()
	{
		Initialized = true;
        Core.Logger.DEBUG(LogCat.PLUGINS, "FB.Init completed.");
		TrackInstall();
    }

    private void SendPost(string[] args)
    {
        Core.Logger.L(LogCat.PLUGINS, "SendPost");
        if (args == null || args.Length <= 0)
        {
            Callback("general;facebook-error");
            return;
        }
        
        if (Login(new LoginHandler { successHandler = () => SendPost(args) }))
        {
            return;
        }
        
        Core.Logger.L(LogCat.PLUGINS, "post " + args[0]);
        // All six keys read below must be present in the JSON, or the indexer throws before
        // anything is sent.
        var someParams = (Dictionary<string, object>)Json.Deserialize(args[0]);

        var form = new WWWForm();
        form.AddField("message", (string) someParams["message"]);
        form.AddField("name", (string) someParams["name"]);
        form.AddField("link", (string) someParams["link"]);
        form.AddField("caption", (string) someParams["caption"]);
        form.AddField("description", (string) someParams["description"]);
        form.AddField("picture", (string) someParams["picture"]);

        FB.API("me/feed", HttpMethod.POST, CallbackPost, form);
    }

    private void SendRecommandApp(string[] args)
    {
        Core.Logger.L(LogCat.PLUGINS, "SendRecommandApp");
        if (args == null || args.Length <= 0)
        {
            Callback("general;facebook-error");
            return;
        }
        
        if (Login(new LoginHandler { successHandler = () => SendRecommandApp(args) }))
        {
            return;
        }
        
        Core.Logger.L(LogCat.PLUGINS, "recommand app " + args[0]);
        var someParams = (Dictionary<string, object>)Json.Deserialize(args[0]);

        var form = new WWWForm();
		form.AddField("message", (string) someParams["message"]);
        form.AddField("name", (string) someParams["name"]);
        form.AddField("link", (string) someParams["link"]);
        form.AddField("caption", (string) someParams["caption"]);
        form.AddField("description", (string) someParams["description"]);
        form.AddField("picture", (string) someParams["picture"]);
		// The post targets fbid's feed rather than the current user's own feed.
		string fbid = (string) someParams["fbid"];
		
		FB.API(fbid+"/feed", HttpMethod.POST, CallbackRecommandApp, form);
    }

    /// <summary>
    /// Bundles what happens after a login attempt. The success action typically re-runs the
    /// operation that needed the login.
    /// </summary>
    protected class LoginHandler
    {
        public delegate void OnError(string error = null);

        public OnError errorHandler;
        public Action successHandler;

        public void HandleLoginResult(FBResult result)
        {
            Core.Logger.L(LogCat.PLUGINS, "Login Callback called");
            // The response is parsed before the error check, so the error path still depends on
            // result.Text parsing without throwing.
            var response = (Dictionary<string, object>)Json.Deserialize(result.Text);
            if (result.Error != null)
            {
                Core.Logger.L(LogCat.PLUGINS, "Login Callback resulted in an error");
                if (errorHandler != null)
                {
                    errorHandler(result.Error);
                }
                return;
            }
            // On a cancelled login, errorHandler receives result.Error, which is null on this
            // path. With the default handler, that logs "Error: " and reports "general;error".
            bool loggedIn = (bool)response["is_logged_in"];
            if (!loggedIn)
            {
                Core.Logger.L(LogCat.PLUGINS, "Not logged in, maybe user cancelled");
                if (errorHandler != null)
                {
                    errorHandler(result.Error);
                }
            }
            else if (successHandler != null)
            {
                Core.Logger.L(LogCat.PLUGINS, "Login Callback successful");
                successHandler();
            }
        }
    }

    /// <summary>
    /// Image bytes and file name sent as the "image" part of the photo upload in PostScreenShot.
    /// </summary>
    public class ScreenShotData
    {
        public byte[] ImageBytes;
        public string FileName;
    }
}
