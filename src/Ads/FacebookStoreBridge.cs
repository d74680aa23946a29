/*
 * Connects in-app purchasing and login to the Facebook SDK. FacebookStoreBridge reads the app's
 * product object ids from the billing config and requests each one through FB.API once the plugin
 * manager reports that it is initialized. It sends results back through Callback as
 * semicolon-separated strings such as "getProducts;..." or "purchase;...". FacebookLoginBase runs
 * a login state machine that moves forward when child states are removed: FbPluginManager children
 * return command results in ReturnParams, and MultiMessageState children report that a dialog
 * closed. The post, connect, invite and ranking handlers each override PerformAction to make their
 * request once a user is known, and they finish through HandleSuccess or GetParent.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Startup;
using Core;
using App.Configuration;
using App.States;
using App.Gameplay;
using App2;
using Client;
using H;
using Facebook;

namespace Ads
{
	internal class FacebookStoreBridge : j.jS
	{
		private FbPluginManager fbManager;
		private bool initialized = false;
		/// <summary>
		/// Holds the growing list of Base64 product entries, or the bare "getProducts;" marker
		/// after a failed response.
		/// </summary>
		private string productsResult = string.Empty;
		/// <summary>
		/// Increased by y() once for each non-empty object id and compared with retrievedCount to
		/// tell when the product list is complete.
		/// </summary>
		private int productCount = 0;

		private string purchaseProductId;
		/// <summary>
		/// Set by h and read by OnPurchaseCompleted to name the product in the purchase callback.
		/// </summary>
		private string pendingProductId = string.Empty;
		private int retrievedCount = 0;

		private List<XmlInAppProduct> products;

		/// <summary>
		/// Returns the object ids of the current app's products joined with ';', skipping empty
		/// ids. For example, ids "a", "" and "b" give "a;b" and add 2 to productCount.
		/// </summary>
		protected override string y()
		{
			string productIdentifier = SceneState.TickGuarded<AppConfig>().Ws.ProductIdentifier;
			products = AppConfigLoader.GetSection<XmlInAppBilling>().GetProductsForApplication(productIdentifier);
			string text = string.Empty;
			foreach (XmlInAppProduct xmlInAppProduct in products)
			{
				if (xmlInAppProduct.FbObjectId.Length > 0)
				{
					this.productCount++;
					if (text.Length > 0)
					{
						text += ";";
					}
					text += xmlInAppProduct.FbObjectId;
				}
			}
			return text;
		}

		/// <summary>
		/// Built the first time A runs. The aXl and aXL keys both map to case 3.
		/// </summary>
		private static Dictionary<string, int> commandMap;
		/// <summary>
		/// Answers mapped commands here by setting response and returning null. Unmapped or null
		/// commands go to base.A with an empty argument array, so args is not passed on.
		/// </summary>
		protected override string A(string command, out string response, params string[] args)
		{
			System.Random rand = new System.Random();
			string key = command;
			if (key != null)
			{
				if (FacebookStoreBridge.commandMap == null)
				{
					FacebookStoreBridge.commandMap = new Dictionary<string, int>(9)
					{
						{
							"loadInventory",
							0
						},
						{
							aXk,
							1
						},
						{
							"saveInventory",
							2
						},
						{
							aXl,
							3
						},
						{
							aXL,
							3
						},
						{
							"openPurchases",
							4
						},
						{
							aXm,
							5
						},
						{
							aXK,
							6
						},
						{
							aXn,
							7
						}
					};
				}
				int num;
				if (FacebookStoreBridge.commandMap.TryGetValue(key, out num))
				{
					switch (num)
					{
					case 0:
						response = "loadInventory;";
						return null;
					case 1:
						response = aXk;
						return null;
					case 2:
						response = "saveInventory";
						return null;
					case 3:
					{
						// Each entry is a ';'-separated record of id, price, title, description
						// and a trailing 0. It is Base64-encoded as UTF-8 so that its own
						// semicolons do not clash with the list separator.
						string credits_ = "credits_1;€ 0,89;Coins, coins, coins;10.000 coins;0";
						string text = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(credits_));
						string credits_2 = "credits_2;€ 1,79;Stack of coins;25.000 coins;0";
						string text2 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(credits_2));
						string credits_3 = "credits_3;€ 2,49;Pile of coins;40.000 coins;0";
						string text3 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(credits_3));
						string credits_4 = "credits_4;€ 3,49;Bucket of coins;60.000 coins;0";
						string text4 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(credits_4));
						string credits_5 = "credits_5;€ 5,49;Chest of coins;100.000 coins;0";
						string text5 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(credits_5));
						string megapack_bike = "megapack;€ 5,49;Mega Pack; Indestructible Titanium Skis and all bonus tracks;0";
						string text6 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(megapack_bike));
						string levelpack_level = "levelpack;€ 6,29;Level Pack; All 12 levels instantly unlocked;0";
						string text7 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(levelpack_level));
						string bikepack_bike = "bikepack;€ 6,29;Bike Pack; Contains all available bikes;0";
						string text8 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(bikepack_bike));
						string armorpack_bike = "armorpack;€ 6,29;Armor Pack; Instant full upgrade of the body armor;0";
						string text9 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(armorpack_bike));
						// Entries follow the Concat order, and the credits entries run from
						// credits_5 down to credits_1 at the end.
						response = string.Concat(new string[]
						{
							"getProducts;",
							text6,
							";",
							text9,
							";",
							text7,
							";",
							text8,
							";",
							text5,
							";",
							text4,
							";",
							text3,
							";",
							text2,
							";",
							text
						});
						return null;
					}
					case 4:
						response = "openPurchases";
						return null;
					case 5:
					{
						// The orderId is a random number in 0..9999998 and productId is the last
						// id passed to h. The JSON is Base64-encoded and sent as
						// "purchase;<base64>;".
						string developerPayload = string.Empty + rand.Next(0, 9999999).ToString();
						string s = "{\"orderId\":\"" + developerPayload + "\",\"packageName\":\"com.bratenor.sc\",\"productId\":\"" + this.purchaseProductId + "\",\"purchaseTime\":1363175396000,\"purchaseState\":0,\"developerPayload\":\"47e3b6d02ff773ac\",\"purchaseToken\":\"\"}";
						string text10 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s));
						response = "purchase;" + text10 + ";";
						return null;
					}
					case 6:
						// The trailing number is random, in 0..9999998, and comes from the
						// System.Random created at the start of this call.
						response = "consumePurchases;test.consumable;" + rand.Next(0, 9999999).ToString();
						return null;
					case 7:
						response = aXn;
						return null;
					}
				}
			}
			return base.A(command, out response, new string[0]);
		}

		/// <summary>
		/// Does nothing until C() has seen the plugin manager initialized. It clears productsResult
		/// and then requests every id from y(). The final check reports an error only if a failed
		/// response has already set the "getProducts;" marker by the time the loop ends.
		/// </summary>
		public override void Z()
		{
			if (!this.initialized)
			{
				return;
			}
			this.productsResult = string.Empty;
			string text = this.y();
			string[] fbProductsIds = text.Split(new char[]
			{
				';'
			});
			string[] array = fbProductsIds;
			for (int i = 0; i < array.Length; i++)
			{
				string productId = array[i];
				this.RequestProductInfo(productId);
			}
			if (this.productsResult.Contains("getProducts;"))
			{
				this.Callback("error");
				Logger.e("error in reteriveing one of the products");
			}
		}

		/// <summary>
		/// Stores the plugin in aXO, fetches the plugin manager and clears initialized, so the next
		/// C() call that finds the manager ready runs Z and loads products.
		/// </summary>
		public override void A(j.jR plugin)
		{
			this.aXO = plugin;
			this.fbManager = SceneState.TickGuarded<FbPluginManager>();
			this.initialized = false;
		}

		/// <summary>
		/// Stores the product id in two places: purchaseProductId for the local purchase command
		/// and pendingProductId for OnPurchaseCompleted. It then looks up the billing app whose Id
		/// matches this app's product identifier.
		/// </summary>
		public override void h(string productId)
		{
			if (!this.initialized)
			{
				this.Callback("error;");
			}
			this.purchaseProductId = productId;
			this.pendingProductId = productId;
			string productIdentifier = SceneState.TickGuarded<AppConfig>().Ws.ProductIdentifier;
			XmlIabApp xmlIabApp = AppConfigLoader.GetSection<XmlInAppBilling>().Apps.Where(new Func<XmlIabApp, bool>(delegate(XmlIabApp s)
			{
				return s.Id == productIdentifier;
			})).FirstOrDefault<XmlIabApp>();
			// When no billing app matches, no purchase starts and no callback is sent from here.
			if (xmlIabApp != null)
			{
				// FbUrl gets a trailing slash if it has none. For example, FbUrl "shop" and
				// product "p1" give "shop/p1.html".
				string str = xmlIabApp.FbUrl.EndsWith("/") ? xmlIabApp.FbUrl : (xmlIabApp.FbUrl + "/");
				string url = str + productId + ".html";
				Logger.A(LogCat.PLUGINS, "purchasing fb product: " + url);
				this.PurchaseProduct(url);
			}
		}

		/// <summary>
		/// Polls the plugin manager on each call until it reports initialized. On the first call
		/// that finds it ready, initialized is set before Z runs, because Z returns early while
		/// initialized is false. After that, calls return at once.
		/// </summary>
		public override void C()
		{
			base.C();
			if (this.fbManager == null || this.initialized)
			{
				return;
			}
			bool isInitialized = this.fbManager.Initialized;
			if (isInitialized)
			{
				if (!this.initialized)
				{
					this.initialized = isInitialized;
					this.Z();
					return;
				}
			}
			this.initialized = isInitialized;
		}

		/// <summary>
		/// Returns false with an empty id when the JSON is not an object, has no payment_id or
		/// holds null there. Any other exception type reaches the caller.
		/// </summary>
		private bool TryParsePaymentId(string json, out string paymentId)
		{
			bool result;
			try
			{
				Dictionary<string, object> dictionary = (Dictionary<string, object>)Facebook.MiniJSON.Json.Deserialize(json);
				paymentId = dictionary["payment_id"].ToString();
				result = true;
				return result;
			}
			catch (InvalidCastException ex)
			{
				Logger.A(LogCat.PLUGINS, "InvalidCastException");
				Logger.A(LogCat.PLUGINS, ex.Message);
			}
			catch (KeyNotFoundException ex2)
			{
				Logger.A(LogCat.PLUGINS, "KeyNotFoundException");
				Logger.A(LogCat.PLUGINS, ex2.Message);
			}
			catch (NullReferenceException ex3)
			{
				Logger.A(LogCat.PLUGINS, "NullReferenceException");
				Logger.A(LogCat.PLUGINS, ex3.Message);
			}
			paymentId = string.Empty;
			result = false;
			return result;
		}

		private bool TryParseProduct(string json, out string product)
		{
			bool result;
			try
			{
				Dictionary<string, object> dictionary = (Dictionary<string, object>)Facebook.MiniJSON.Json.Deserialize(json);
				// Expects data.price to be a list of objects with amount and currency. When there
				// are several prices, the last one is used.
				List<object> list = (List<object>)((Dictionary<string, object>)dictionary["data"])["price"];
				string text = string.Empty;
				string text2 = string.Empty;
				foreach (object current in list)
				{
					Dictionary<string, object> dictionary2 = (Dictionary<string, object>)current;
					text = dictionary2["amount"].ToString();
					text2 = dictionary2["currency"].ToString();
				}
				// The product id is the url's file name without extension. For example, a url
				// ending in "/p1.html" with currency "USD", amount "0.99", title T and description
				// D gives "p1;USD 0.99;T;D;0".
				string path = (string)dictionary["url"];
				string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(path);
				string str = text2 + " " + text;
				product = fileNameWithoutExtension + ";" + str + ";" + (string)dictionary["title"] + ";" + (string)dictionary["description"] + ";0";
				// retrievedCount grows only when a parse succeeds.
				this.retrievedCount++;
				result = true;
				return result;
			}
			catch (InvalidCastException ex)
			{
				Logger.A(LogCat.PLUGINS, "InvalidCastException");
				Logger.A(LogCat.PLUGINS, ex.Message);
			}
			catch (KeyNotFoundException ex2)
			{
				Logger.A(LogCat.PLUGINS, "KeyNotFoundException");
				Logger.A(LogCat.PLUGINS, ex2.Message);
			}
			catch (NullReferenceException ex3)
			{
				Logger.A(LogCat.PLUGINS, "NullReferenceException");
				Logger.A(LogCat.PLUGINS, ex3.Message);
			}
			product = string.Empty;
			result = false;
			return result;
		}

		private void ReportError(String message)
		{
			Logger.a(LogCat.PLUGINS, "Error: " + message, null);
			this.Callback("error");
		}

		/// <summary>
		/// Appends each parsed product as Base64 of its UTF-8 text, separated by ';', and sends
		/// "getProducts;" plus the list once retrievedCount reaches productCount. An error or a
		/// failed parse replaces productsResult with the bare "getProducts;" marker, which Z
		/// checks, and sends "error;".
		/// </summary>
		private void OnProductInfoReceived(FBResult result)
		{
			string text = string.Empty;
			if (string.IsNullOrEmpty(result.Error) && this.TryParseProduct(result.Text, out text))
			{
				if (this.productsResult.Length > 0)
				{
					this.productsResult += ";";
				}
				Logger.A(LogCat.PLUGINS, "retreiving products from fb: " + text);
				this.productsResult += Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));
				if (this.retrievedCount >= this.productCount)
				{
					string text2 = "getProducts;" + this.productsResult;
					this.Callback(text2);
				}
			}
			else
			{
				this.productsResult = "getProducts;";
				this.Callback("error;");
			}
		}

		private void RequestProductInfo(string productId)
		{
			// Issues a GET with the object id as the Graph path. The answer arrives in
			// OnProductInfoReceived.
			FB.API(string.Empty + productId + string.Empty, HttpMethod.GET, new FacebookDelegate(this.OnProductInfoReceived), null);
		}

		private void OnPurchaseCompleted(FBResult result)
		{
			string text;
			if (string.IsNullOrEmpty(result.Error) && this.TryParsePaymentId(result.Text, out text))
			{
				// Milliseconds since the Unix epoch in UTC. For example, one second after the
				// epoch gives 1000.
				long num = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
				// For example, product "p1", payment id "12345" and time 1000 give
				// "purchase;p1;12345;1000".
				string str = "purchase;" + this.pendingProductId + ";" + text + ";" + num.ToString();
				this.Callback(str);
			}
			else
			{
				this.Callback("error;");
			}
			// Cleared after success and failure alike, so a later result cannot reuse this product
			// id.
			this.pendingProductId = string.Empty;
		}

		private void PurchaseProduct(string url)
		{
			if (url == null)
			{
				this.Callback("error;");
				return;
			}
			FacebookDelegate callback = new FacebookDelegate(this.OnPurchaseCompleted);
			// Passes the url and "purchaseitem" to FB.B.A, with OnPurchaseCompleted as the
			// callback.
			FB.B.A(url, "purchaseitem", 1, null, null, null, null, null, callback);
		}
	}
	/// <summary>
	/// Base state for Facebook actions that need a logged-in user. On activation it either shows
	/// StartMessage first or starts login. Results come back through OnChildRemoved, and subclasses
	/// do their work in PerformAction once HandleUserInfo accepts the user.
	/// </summary>
	public class FacebookLoginBase : SceneState
	{
		protected enum LoginState
		{
			Starting,
			LoggingIn,
			Failed,
			Connected,
			Retry
		}

		public class UserInfo
		{
			public string Id;

			public string Token;

			public string Name;
		}

		public string StartMessage;

		private static Dictionary<string, int> commandIndices;

		protected LoginState State2;

		protected FacebookLoginBase.UserInfo LoginUser;

		public bool IsConnected()
		{
			return this.State2 == LoginState.Connected;
		}

		/// <summary>
		/// Handles two kinds of finished child. An FbPluginManager with return params is dispatched
		/// on its first param. A MultiMessageState means the dialog closed, and what happens next
		/// depends on State2.
		/// </summary>
		public override void OnChildRemoved(ControlNode child)
		{
			base.OnChildRemoved(child);
			FbPluginManager fbPluginManager = child as FbPluginManager;
			if (fbPluginManager != null && fbPluginManager.HasReturnParams())
			{
				fbPluginManager.PrintParams();
				string text = fbPluginManager.ReturnParams[0];
				if (text != null)
				{
					if (FacebookLoginBase.commandIndices == null)
					{
						FacebookLoginBase.commandIndices = new Dictionary<string, int>(4)
						{
							{
								"logout",
								0
							},
							{
								"login",
								1
							},
							{
								"getUserInfo",
								2
							},
							{
								"general",
								3
							}
						};
					}
					int num;
					if (FacebookLoginBase.commandIndices.TryGetValue(text, out num))
					{
						switch (num)
						{
						// A finished logout leads straight to a new login, which the Retry path
						// relies on. A finished login then asks for user info.
						case 0:
							this.RequestLogin();
							break;
						case 1:
							this.RequestUserInfo();
							break;
						case 2:
						{
							// getUserInfo returns id, name and token in params 1, 2 and 3.
							FacebookLoginBase.UserInfo userInfo = new FacebookLoginBase.UserInfo();
							userInfo.Id = fbPluginManager.ReturnParams[1];
							userInfo.Name = fbPluginManager.ReturnParams[2];
							userInfo.Token = fbPluginManager.ReturnParams[3];
							this.HandleUserInfo(userInfo);
							break;
						}
						case 3:
							if (fbPluginManager.ReturnParams[1] == "error" || fbPluginManager.ReturnParams[1] == "facebook-error")
							{
								Logger.A(LogCat.PLUGINS, "Fb error");
								this.HandleError();
							}
							else if (fbPluginManager.ReturnParams[1] == "cancel")
							{
								Logger.A(LogCat.PLUGINS, "Fb cancel");
								this.GetPreviousSibling();
							}
							break;
						}
					}
				}
			}
			else
			{
				MultiMessageState messageState = child as MultiMessageState;
				if (messageState != null)
				{
					switch (this.State2)
					{
					// In Starting the dialog is the confirmation: IsReady() true starts login
					// through GetActivationLevel, and anything else closes the state.
					case FacebookLoginBase.LoginState.Starting:
						if (messageState.IsReady())
						{
							this.GetActivationLevel();
						}
						else
						{
							this.GetParent();
						}
						break;
					case FacebookLoginBase.LoginState.LoggingIn:
						this.GetParent();
						break;
					case FacebookLoginBase.LoginState.Failed:
						this.GetParent();
						break;
					case FacebookLoginBase.LoginState.Connected:
						this.HandleSuccess();
						break;
					// Retry means the returned id differs from the profile's. Confirming turns
					// explicit login back on, saves it, shows the spinner and logs out, and the
					// logout result then triggers RequestLogin.
					case FacebookLoginBase.LoginState.Retry:
						if (!messageState.IsReady())
						{
							this.GetParent();
						}
						else
						{
							this.SetShowSocialLogin(true);
							SceneState.TickGuarded<UserConfigStore>().SaveConfig();
							this.SetState(FacebookLoginBase.LoginState.LoggingIn, this.GetStateMessage());
							this.PreUpdate<FbPluginManager>().Call("logout", new string[0]);
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// True when the edition is not a Facebook game and the user config asks for the login
		/// dialog. In that case StartLogin calls login first instead of going straight to
		/// getUserInfo.
		/// </summary>
		public bool GetDepth()
		{
			return !SceneState.TickGuarded<AppSettings>().edition.FacebookGame && SceneState.TickGuarded<UserConfigStore>().GetConfig().ShowSocialLogin;
		}

		public void SetShowSocialLogin(bool show)
		{
			SceneState.TickGuarded<UserConfigStore>().GetConfig().ShowSocialLogin = show;
		}

		/// <summary>
		/// Clears StartMessage so that a later activation without a new message skips the
		/// confirmation dialog.
		/// </summary>
		public override void OnDeactivate()
		{
			SceneState.TickGuarded<MenuBarManager>().RequestStateChange(this);
			this.StartMessage = null;
			base.OnDeactivate();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			// Cleared so that no user from an earlier run reaches PerformAction.
			this.LoginUser = null;
			this.KeepActive = true;
			SceneState.TickGuarded<MenuBarManager>().ChangeToState(this);
			if (!string.IsNullOrEmpty(this.StartMessage))
			{
				this.SetState(FacebookLoginBase.LoginState.Starting, this.StartMessage);
			}
			else
			{
				this.StartLogin();
			}
		}

		protected virtual void PerformAction()
		{
		}

		protected virtual void GetActivationLevel()
		{
			this.StartLogin();
		}

		/// <summary>
		/// Default failure path: marks the state Failed and removes it.
		/// </summary>
		protected virtual void GetParent()
		{
			this.State2 = FacebookLoginBase.LoginState.Failed;
			this.RemoveSelf();
		}

		protected virtual string GetStateMessage()
		{
			return string.Empty;
		}

		protected virtual void GetPreviousSibling()
		{
			this.GetParent();
		}

		protected virtual void HandleError()
		{
			string message = StringTable.Translate("Facebook.Error");
			this.SetState(FacebookLoginBase.LoginState.Failed, message);
		}

		/// <summary>
		/// A profile already linked to a different id shows the Retry dialog, with the stored name
		/// in place of %name%. An unlinked profile, or one with the same id, goes on to
		/// PerformAction.
		/// </summary>
		protected virtual void HandleUserInfo(FacebookLoginBase.UserInfo user)
		{
			this.LoginUser = user;
			string socialId = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().Player.SocialId;
			string socialName = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().Player.SocialName;
			if (!string.IsNullOrEmpty(socialId) && !socialId.Equals(user.Id))
			{
				string message = StringTable.Translate("Facebook.Retry");
				message = message.Replace("%name%", socialName);
				this.SetState(FacebookLoginBase.LoginState.Retry, message);
			}
			else
			{
				this.PerformAction();
			}
		}

		/// <summary>
		/// Turning ShowSocialLogin off and saving it means later StartLogin calls skip the explicit
		/// login step.
		/// </summary>
		protected virtual void RequestUserInfo()
		{
			this.SetShowSocialLogin(false);
			SceneState.TickGuarded<UserConfigStore>().SaveConfig();
			Logger.A(LogCat.PLUGINS, "calling getUserInfo");
			this.PreUpdate<FbPluginManager>().Call("getUserInfo", new string[0]);
		}

		protected virtual void RequestLogin()
		{
			this.PreUpdate<FbPluginManager>().Call("login", new string[0]);
		}

		/// <summary>
		/// State2 must be set before UpdateDialogMode, because that method picks the dialog mode
		/// from it. PreUpdate is called for the message dialog first when it is not active.
		/// </summary>
		protected virtual void SetState(FacebookLoginBase.LoginState state, string message)
		{
			this.State2 = state;
			MultiMessageState messageState = SceneState.TickGuarded<MultiMessageState>();
			if (!messageState.IsActive())
			{
				this.PreUpdate<MultiMessageState>();
			}
			this.UpdateDialogMode();
			messageState.SetText(message);
		}

		protected void RefreshSocialProfile()
		{
			MultiMessageState messageState = SceneState.TickGuarded<MultiMessageState>();
			if (messageState.IsActive())
			{
				this.RemoveChild(messageState);
			}
		}

		private void UpdateDialogMode()
		{
			MultiMessageState messageState = SceneState.TickGuarded<MultiMessageState>();
			// Starting and Retry share the cancel dialog because both wait for the user to
			// confirm, as handled in OnChildRemoved.
			if (this.State2 == FacebookLoginBase.LoginState.Starting || this.State2 == FacebookLoginBase.LoginState.Retry)
			{
				messageState.SetMode(MultiMessageState.DialogMode.CancelCentered);
			}
			else if (this.State2 == FacebookLoginBase.LoginState.LoggingIn)
			{
				messageState.SetMode(MultiMessageState.DialogMode.Spinning);
			}
			else if (this.State2 == FacebookLoginBase.LoginState.Failed)
			{
				messageState.SetMode(MultiMessageState.DialogMode.WarningMode);
			}
			else if (this.State2 == FacebookLoginBase.LoginState.Connected)
			{
				messageState.SetMode(MultiMessageState.DialogMode.OkCentered);
			}
		}

		protected virtual void HandleSuccess()
		{
			this.State2 = FacebookLoginBase.LoginState.Connected;
			this.RemoveSelf();
		}

		private void StartLogin()
		{
			this.SetState(FacebookLoginBase.LoginState.LoggingIn, this.GetStateMessage());
			if (this.GetDepth())
			{
				this.PreUpdate<FbPluginManager>().Call("login", new string[0]);
			}
			else
			{
				Logger.A(LogCat.PLUGINS, "calling getUserInfo");
				this.PreUpdate<FbPluginManager>().Call("getUserInfo", new string[0]);
			}
		}
	}
	public class FacebookPostHandler : FacebookLoginBase
	{
		public FbPluginManager.ScreenShotData Screenshot;

		public string MessageTemplate;

		private static Dictionary<string, int> postCommands;

		/// <summary>
		/// With a screenshot, it hands the screenshot to the plugin manager and calls
		/// postScreenShot with only a message. Otherwise it calls post with the profile id, the
		/// message and the translated name, link, caption, description and picture. For example,
		/// template "%name% scored" with user name "P1" gives {"message":"P1 scored"}.
		/// </summary>
		protected override void PerformAction()
		{
			base.PerformAction();
			if (this.Screenshot != null)
			{
				string text = "\"message\":\"{0}\"";
				text = string.Format(text, this.MessageTemplate.Replace("%name%", this.LoginUser.Name));
				Logger.A(LogCat.PLUGINS, "calling post screenshot");
				SceneState.TickGuarded<FbPluginManager>().ScreenShot = this.Screenshot;
				this.PreUpdate<FbPluginManager>().Call("postScreenShot", new string[]
				{
					"{" + text + "}"
				});
			}
			else
			{
				string text2 = "\"fbid\":\"{0}\", \"message\":\"{1}\", \"name\":\"{2}\", \"link\":\"{3}\", \"caption\":\"{4}\", \"description\":\"{5}\", \"picture\":\"{6}\"";
				text2 = string.Format(text2, new object[]
				{
					SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().Player.SocialId,
					this.MessageTemplate.Replace("%name%", this.LoginUser.Name),
					StringTable.Translate("FacebookPost.Name"),
					StringTable.Translate("FacebookPost.Link"),
					StringTable.Translate("FacebookPost.Caption"),
					StringTable.Translate("FacebookPost.Desc"),
					StringTable.Translate("FacebookPost.Pic")
				});
				Logger.A(LogCat.PLUGINS, "calling post");
				this.PreUpdate<FbPluginManager>().Call("post", new string[]
				{
					"{" + text2 + "}"
				});
			}
		}

		protected override string GetStateMessage()
		{
			return StringTable.Translate("StateFbPost.Message");
		}

		/// <summary>
		/// Either post command finishing counts as success. Other commands get only the base
		/// handling.
		/// </summary>
		public override void OnChildRemoved(ControlNode child)
		{
			base.OnChildRemoved(child);
			FbPluginManager fbPluginManager = child as FbPluginManager;
			if (fbPluginManager != null && fbPluginManager.HasReturnParams())
			{
				string text = fbPluginManager.ReturnParams[0];
				if (text != null)
				{
					if (FacebookPostHandler.postCommands == null)
					{
						FacebookPostHandler.postCommands = new Dictionary<string, int>(2)
						{
							{
								"post",
								0
							},
							{
								"postScreenShot",
								1
							}
						};
					}
					int num;
					if (!FacebookPostHandler.postCommands.TryGetValue(text, out num))
					{
						return;
					}
					switch (num)
					{
					case 0:
					case 1:
						this.HandleSuccess();
						break;
					}
				}
			}
		}

		public override void OnDeactivate()
		{
			// Cleared so that a later post without a new screenshot takes the plain post path.
			this.Screenshot = null;
			base.OnDeactivate();
		}

		/// <summary>
		/// Reports the event as handled every time.
		/// </summary>
		public override void OnChildRemoved(ref bool handled)
		{
			handled = true;
		}
	}
	public class FacebookConnectHandler : FacebookLoginBase
	{
		private string socialId;

		private string socialName;

		/// <summary>
		/// Wraps the cached id and the Base64 of the UTF-8 name in a FacebookConnectRequest and
		/// adds it to the network transfer state. PreUpdate is then called for that state.
		/// </summary>
		protected override void PerformAction()
		{
			Logger.A(LogCat.PLUGINS, "Fb connect success");
			string v = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(this.socialName));
			FacebookConnectRequest request = new FacebookConnectRequest(this.socialId, v);
			SceneState.TickGuarded<StateNetworkTransfer>().AddCommand(request);
			this.PreUpdate<StateNetworkTransfer>();
		}

		protected override string GetStateMessage()
		{
			return StringTable.Translate("StateMenuFbConnect.Connect");
		}

		/// <summary>
		/// When the transfer ends without being aborted and the request's E() is false, the profile
		/// stores the Facebook type, the id from the request and the cached name. It is then saved
		/// and the success message is shown. Any other outcome closes the state.
		/// </summary>
		public override void OnChildRemoved(ControlNode child)
		{
			base.OnChildRemoved(child);
			StateNetworkTransfer transfer = child as StateNetworkTransfer;
			if (transfer != null)
			{
				if (!transfer.GetIsAborted())
				{
					FacebookConnectRequest request = transfer.GetChildrenOfType<FacebookConnectRequest>();
					if (request != null && !request.E())
					{
						XmlProfile xmlProfile = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile();
						xmlProfile.Player.SocialNetworkType = (int)SocialNetworkType.FACEBOOK;
						xmlProfile.Player.SocialId = request.FbId();
						xmlProfile.Player.SocialName = this.socialName;
						SceneState.TickGuarded<ProfileStore>().SaveConfig();
						string message = StringTable.Translate("Facebook.Success");
						message = message.Replace("%name%", this.socialName);
						this.SetState(FacebookLoginBase.LoginState.Connected, message);
						return;
					}
				}
				this.GetParent();
			}
		}

		/// <summary>
		/// Closes at once when the edition has Facebook disabled or the profile is already linked.
		/// StartMessage is set before base.OnActivate so that the base shows the confirmation
		/// instead of starting login.
		/// </summary>
		public override void OnActivate()
		{
			XmlAppEdition edition = SceneState.TickGuarded<AppSettings>().edition;
			if (!edition.IsFacebookEnabled())
			{
				this.RemoveSelf();
				return;
			}
			if (!string.IsNullOrEmpty(SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().Player.SocialId))
			{
				this.RemoveSelf();
				return;
			}
			this.StartMessage = StringTable.Translate("StateMenuFbConnect.Confirm");
			base.OnActivate();
		}

		/// <summary>
		/// Unlinks the profile in memory, with SocialNetworkType set to -1, before showing the
		/// error. The profile is not saved here.
		/// </summary>
		protected override void HandleError()
		{
			XmlProfile xmlProfile = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile();
			xmlProfile.Player.SocialId = string.Empty;
			xmlProfile.Player.SocialName = string.Empty;
			xmlProfile.Player.SocialNetworkType = -1;
			base.HandleError();
		}

		/// <summary>
		/// The name and id are cached before the base call, because the base may call PerformAction
		/// straight away and PerformAction reads them.
		/// </summary>
		protected override void HandleUserInfo(FacebookLoginBase.UserInfo user)
		{
			this.socialName = user.Name;
			this.socialId = user.Id;
			base.HandleUserInfo(user);
		}
	}
	public class FacebookInviteHandler : FacebookLoginBase
	{
		private static Dictionary<string, int> inviteCommands;

		/// <summary>
		/// Builds the message and title JSON from translated strings and asks the plugin manager to
		/// invite friends. The inviteFriends result ends the state as a success.
		/// </summary>
		protected override void PerformAction()
		{
			string text = "\"message\":\"{0}\", \"title\":\"{1}\"";
			text = string.Format(text, StringTable.Translate("FacebookInvite.Message"), StringTable.Translate("FacebookInvite.Title"));
			Logger.A(LogCat.PLUGINS, "calling invite friends");
			this.PreUpdate<FbPluginManager>().Call("inviteFriends", new string[]
			{
				"{" + text + "}"
			});
		}

		protected override string GetStateMessage()
		{
			return StringTable.Translate("StateMenuFbInvite.Message");
		}

		public override void OnChildRemoved(ControlNode child)
		{
			base.OnChildRemoved(child);
			FbPluginManager fbPluginManager = child as FbPluginManager;
			if (fbPluginManager != null && fbPluginManager.HasReturnParams())
			{
				string text = fbPluginManager.ReturnParams[0];
				if (text != null)
				{
					if (FacebookInviteHandler.inviteCommands == null)
					{
						FacebookInviteHandler.inviteCommands = new Dictionary<string, int>(1)
						{
							{
								"inviteFriends",
								0
							}
						};
					}
					int num;
					if (!FacebookInviteHandler.inviteCommands.TryGetValue(text, out num))
					{
						return;
					}
					if (num != 0)
					{
						return;
					}
					Logger.A(LogCat.PLUGINS, "Fb inviteFriends okay");
					this.HandleSuccess();
				}
			}
		}
	}
	public class FacebookLogoutHandler : ProfileDeleteMenu
	{
		/// <summary>
		/// Turns explicit login back on so the next Facebook action goes through the login call. It
		/// then logs out and runs the base handler.
		/// </summary>
		protected override void OnProfileDeleted()
		{
			SceneState.TickGuarded<FacebookLoginBase>().SetShowSocialLogin(true);
			this.PreUpdate<FbPluginManager>().Call("logout", new string[0]);
			base.OnProfileDeleted();
		}
	}
	public class FacebookRankingHandler : FacebookLoginBase
	{
		/// <summary>
		/// A value below 0 means the race in RaceState is used. OnDeactivate resets it to -1.
		/// </summary>
		public int RaceId = -1;

		public List<QualifyingEntry.RaceSetupInfo> RankedFriends;

		public GameMode RaceGameMode;

		public Weather RaceWeather;

		private static Dictionary<string, int> friendCommands;

		/// <summary>
		/// Cleared so that callers see null until the ranking finishes.
		/// </summary>
		protected override void PerformAction()
		{
			this.RankedFriends = null;
			this.PreUpdate<FbPluginManager>().Call("getAppFriends", new string[0]);
		}

		protected override string GetStateMessage()
		{
			return StringTable.Translate("StateRaceFbRanking.Message");
		}

		public override void OnDeactivate()
		{
			this.RaceId = -1;
			base.OnDeactivate();
		}

		public override void OnChildRemoved(ControlNode child)
		{
			base.OnChildRemoved(child);
			FbPluginManager fbPluginManager = child as FbPluginManager;
			if (fbPluginManager != null && fbPluginManager.HasReturnParams())
			{
				StateNetworkTransfer transfer = SceneState.TickGuarded<StateNetworkTransfer>();
				string text = fbPluginManager.ReturnParams[0];
				if (text != null)
				{
					if (FacebookRankingHandler.friendCommands == null)
					{
						FacebookRankingHandler.friendCommands = new Dictionary<string, int>(1)
						{
							{
								"getAppFriends",
								0
							}
						};
					}
					int num;
					if (FacebookRankingHandler.friendCommands.TryGetValue(text, out num))
					{
						if (num != 0)
						{
							return;
						}
						// ReturnParams holds the command name followed by friend ids, so more than
						// one entry means at least one friend.
						if (fbPluginManager.ReturnParams.Length > 1)
						{
							List<string> friendsIds = fbPluginManager.ReturnParams.ToList<string>();
							// Slot 0, the command name, is replaced by the player's own id. For
							// example, [getAppFriends, f1, f2] becomes [own id, f1, f2].
							friendsIds[0] = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().Player.SocialId;
							if (this.RaceId < 0)
							{
								RaceState raceState = SceneState.TickGuarded<RaceState>();
								// Tournament races pass only the start position. Other races pass
								// position, weather and game mode.
								bool isTournament = raceState.GetNextSibling() == global::Magic.Game.Common.User.RaceType.TOURNAMENT;
								transfer.AddCommand(isTournament ? new Hj(raceState.StartPosition, friendsIds) : new Hj(raceState.Position, (int)raceState.Weather, raceState.RaceGameMode, friendsIds));
							}
							else
							{
								transfer.AddCommand(new Hj(this.RaceId, (int)this.RaceWeather, this.RaceGameMode, friendsIds));
							}
							// The transfer's removal comes back into this method through the
							// StateNetworkTransfer branch below.
							this.AddChild(transfer);
						}
						else
						{
							// With no friends the ranking is an empty list and no network request
							// is made.
							this.RankedFriends = new List<QualifyingEntry.RaceSetupInfo>();
							this.HandleSuccess();
						}
					}
				}
			}
			else
			{
				StateNetworkTransfer transfer2 = child as StateNetworkTransfer;
				if (transfer2 != null)
				{
					if (!transfer2.GetIsAborted())
					{
						// A transfer that ends without being aborted, and whose Hj has E() false,
						// supplies RankedFriends from aLp. Anything else closes the state through
						// GetParent.
						Hj hj = transfer2.GetChildrenOfType<Hj>();
						if (hj != null && !hj.E())
						{
							this.RankedFriends = hj.aLp;
							this.HandleSuccess();
							return;
						}
					}
					this.GetParent();
				}
			}
		}
	}
}
