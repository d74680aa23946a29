/*
 * Tracks which client content version is in use and keeps a version history that maps bundle names
 * to download URLs and sizes. On activation it reconciles a version record cached on disk with the
 * build's main bundle version. It then loads a history from disk or the built-in resource and
 * starts downloading a fresh one, which Tick() collects. Each accepted history may raise the
 * cached version through UpdateHistory. SetOnlineMode compares the reachable versions with
 * versionHistory.B() to return SUCCESS, RESTART_REQUIRED or MAINBUNDLEUPDATE_REQUIRED. Web player
 * builds skip the disk record and use the configured main bundle version.
 */
using App.Configuration;
using Core;
using Startup;
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;

namespace ClientUpdate
{
	public class UpdateManager : SceneState
	{
		public enum SetOnlineModeResult
		{
			SUCCESS,
			MAINBUNDLEUPDATE_REQUIRED,
			RESTART_REQUIRED,
			NOT_INITIALIZED
		}

		private const string CachedVersionFileName = "cachedversion.xml";
		
		private const string CachedVersionHistoryFileName = "CachedVersionHistory.xml";
		
		private const string VersionHistoryResourcePath = "__VERSIONHISTORY__/clientversionhistory";
		
		public const string VersionsFolder = "Versions";
		
		public const string TestServerLabel = "TestUpdateServer";
		
		private const string LiveServerUrl = "http://updater.example";
		
		private const string DevServerUrl = "http://203.0.113.8:8000/versions";
		
		public const string BundleExtension = ".txt.bin";
		
		public const string Separator = "_";
		
		public const string VersionSeparator = "_v";

		/// <summary>
		/// Lazily loaded copy of cachedversion.xml. Every change goes through SetCachedVersion,
		/// which writes it straight back to disk.
		/// </summary>
		private XmlCachedVersionInfo cachedInfo;

        /// <summary>
        /// True only after Tick() has accepted a downloaded history. Until then SetOnlineMode
        /// returns NOT_INITIALIZED.
        /// </summary>
        private bool historyDownloaded;

        private VersionHistory versionHistory;

        /// <summary>
        /// Pending history request, or null when none is in flight. Tick() clears it once it has
        /// finished, whatever the outcome.
        /// </summary>
        private WWW download;

        public int CurrentVersion()
        {
            // Outside the web player this reads the record with creation enabled, so the first
            // call writes a record holding the main bundle version.
            return Core.Logger.I() == MagicPlatform.WEBPLAYER ? SceneState.aM<AppConfig>().Wq.MainBundleVersion : this.GetCachedVersionInfo(true).Id;
        }

        public bool IsSafeMode()
        {
            return Core.Logger.I() != MagicPlatform.WEBPLAYER && this.GetCachedVersionInfo(true).SafeMode;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // Order matters. A new build, or no record at all, first resets the version to the
            // main bundle version and clears safe mode. A safe mode that is still active then
            // rewrites the same version with the flag kept. Only after that is the history loaded,
            // and in safe mode it cannot raise the version.
            if (this.IsMainBundleUpdated())
            {
                Core.Logger.B(LogCat.STREAMING, "Main bundle updated!", null);
                this.SetCachedVersion(SceneState.aM<AppConfig>().Wq.MainBundleVersion, false);
            }
            if (this.IsSafeMode())
            {
                Core.Logger.B(LogCat.STREAMING, "UpdateManager: safe mode active", null);
                this.SetCachedVersion(SceneState.aM<AppConfig>().Wq.MainBundleVersion, true);
            }
            if (this.IsEnabled())
            {
                this.LoadCachedHistory();
                this.ResetDownload();
            }
        }

		/// <summary>
		/// Looks up bundle q. On success r gets its URL, s its version and t its size; on failure
		/// they stay null and zero.
		/// </summary>
		public bool TryGetBundle(string q, out string r, out int s, out int t)
		{
			r = null;
			s = 0;
			t = 0;
			if (Logger.I() == MagicPlatform.WEBPLAYER)
			{
				// In the web player s comes only from this lookup, not from a cached version.
				XmlBundle bundle = this.versionHistory.A(q, out s);
				if (bundle == null)
				{
                    Core.Logger.a(LogCat.STREAMING, "bundle " + q + ", version " + s + " not defined in version history", null);
					return false;
				}
				r = (Logger.J() != MagicUpdateServer.DEV) ? bundle.UrlLive : bundle.UrlTest;
				t = (int)bundle.Size;
				return true;
			}
            if (!this.IsEnabled() || versionHistory == null)
            {
                return false;
            }
			// s enters as the cached version and is overwritten by the lookup's out value.
			s = this.GetCachedVersionInfo(true).Id;
			XmlBundle versionBundle = this.versionHistory.A(q, s, out s);
			if (versionBundle == null)
			{
				return false;
			}
			// DEV uses the test URL, while LIVE and TEST both use the live URL. The size is
			// narrowed to int.
			r = (Logger.J() != MagicUpdateServer.DEV) ? versionBundle.UrlLive : versionBundle.UrlTest;
			t = (int)versionBundle.Size;
			return true;
		}

		public static string CreateSessionId()
		{
			DateTime now = DateTime.Now;
			// Combines date and time parts of the local clock with XOR, then mixes that with both
			// halves of the tick count and with Logger.i(). The three results are printed as hex,
			// each padded to at least four digits; a negative value prints as eight.
			int num = now.Millisecond ^ now.Minute * 63 ^ now.Hour * 4095 ^ now.DayOfYear * 262143 ^ now.Year * 16777215;
			return string.Format("{0:x4}{1:x4}{2:x4}", new object[]
			{
				num ^ (int)now.Ticks,
				num ^ (int)(now.Ticks >> 32),
				num ^ (int)(Logger.i() * 131071.0)
			});
		}

		public XmlAppServer[] GetDepth()
		{
			var history = this.versionHistory;
			if (history == null)
			{
				return null;
			}
			XmlVersion version = history.A();
			if (version == null)
			{
				// Null is returned both when no history is loaded and when A() gives no version,
				// but only the second case is logged.
				Logger.A("GetServers() failed, history without versions");
				return null;
			}
			return version.Servers;
		}

		public bool GetActivationLevel()
		{
			return this.versionHistory != null;
		}

		public bool GetParent()
		{
			return this.historyDownloaded;
		}

		public bool GetPreviousSibling()
		{
			// True when no history download is in flight.
			return this.download == null;
		}

		public void ResetDownload()
		{
			// Clearing the flag first makes SetOnlineMode return NOT_INITIALIZED until the new
			// download is accepted.
			this.historyDownloaded = false;
			this.StartDownload();
		}

		public UpdateManager.SetOnlineModeResult SetOnlineMode()
		{
			if (!this.IsEnabled())
			{
                Core.Logger.B(LogCat.STREAMING, "UpdateManager.SetOnlineMode() returns true (UpdateManager disabled)", null);
				return UpdateManager.SetOnlineModeResult.SUCCESS;
			}
			UpdateManager.SetOnlineModeResult result = UpdateManager.SetOnlineModeResult.SUCCESS;
			if (this.GetParent())
			{
				int id = this.versionHistory.A().Id;
				if (UnityEngine.Application.isWebPlayer)
				{
					// In the web player, only an exact match between the history's A() version and
					// the configured version counts as SUCCESS.
					if (id != this.CurrentVersion())
					{
						result = UpdateManager.SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED;
					}
				}
				else
				{
					int num = this.GetMaxReachableVersion();
					int num2 = this.GetMaxVersionAfterRestart();
					int num3 = this.versionHistory.B();
					// Example: reachable 14 and after-restart 15. With B() at 14 the result is
					// SUCCESS and 14 is cached. At 15 it is RESTART_REQUIRED and the current
					// version is rewritten. At 16 it is MAINBUNDLEUPDATE_REQUIRED and the record
					// is left alone. Both writes clear safe mode.
					if (num >= num3)
					{
						result = UpdateManager.SetOnlineModeResult.SUCCESS;
						this.SetCachedVersion(num, false);
					}
					else if (num2 >= num3)
					{
						result = UpdateManager.SetOnlineModeResult.RESTART_REQUIRED;
						this.SetCachedVersion(this.CurrentVersion(), false);
					}
					else
					{
						result = UpdateManager.SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED;
					}
                    Core.Logger.B(LogCat.STREAMING, string.Concat(new object[]
					{
						"UpdateManager.SetOnlineMode() - maxReachableVersion: ",
						num,
						", maxMandatoryVersion: ",
						num3,
						", maxReachableVersionAfterRestart: ",
						num2
					}), null);
				}
			}
			else
			{
				result = UpdateManager.SetOnlineModeResult.NOT_INITIALIZED;
			}
            Core.Logger.B(LogCat.STREAMING, "UpdateManager.SetOnlineMode() - " + result, null);
			return result;
		}

		public void EnterSafeMode()
		{
			if (Logger.I() == MagicPlatform.WEBPLAYER)
			{
				return;
			}
			// Keeps the current version but sets SafeMode, which stops UpdateHistory from raising
			// the version on later loads.
			this.SetCachedVersion(this.CurrentVersion(), true);
		}

		public bool IsEnabled()
		{
			return Core.Logger.g().GsEnableUpdateManager;
		}

		private void StartDownload()
		{
			if (this.IsEnabled())
			{
				string s = this.GetVersionDownloadUrl();
                Core.Logger.B(LogCat.STREAMING, "UpdateManager.Download() - loading version file from: " + s, null);
				// WWW fetches in the background and Tick() polls it. When the manager is disabled
				// no request is made and historyDownloaded stays false.
				this.download = new WWW(s);
				return;
			}
			this.historyDownloaded = false;
		}

		private XmlCachedVersionInfo GetCachedVersionInfo(bool q)
		{
			// Web player builds never read the disk record; each call returns a fresh record
			// holding the main bundle version.
			if (Logger.I() == MagicPlatform.WEBPLAYER)
			{
				Logger.A("GetCachedVersionInfo(): must not be called in webplayer mode");
				return new XmlCachedVersionInfo
				{
					Id = SceneState.aM<AppConfig>().Wq.MainBundleVersion
				};
			}
			if (this.cachedInfo == null)
			{
				this.cachedInfo = this.LoadCachedVersionInfo();
			}
			// With q false, a missing or unreadable file yields null, which IsMainBundleUpdated
			// treats as a new build. With q true, a record is created and saved instead.
			if (this.cachedInfo == null && q)
			{
				this.SetCachedVersion(SceneState.aM<AppConfig>().Wq.MainBundleVersion, false);
			}
			return this.cachedInfo;
		}

		private int GetMaxVersionAfterRestart()
		{
			int result = CurrentVersion();
			int num = this.versionHistory.A().Id;
			int num2 = num;
			int num3 = this.versionHistory.a();
			// Starts from the history's A() version and caps it below versionHistory.a() whenever
			// that value is above the current version. Example: current 10, A() 15 and a() 12 give
			// 11. With current 12 the cap does not apply and 15 is returned.
			if (num3 > result && num2 > num3 - 1)
			{
				num2 = num3 - 1;
			}
			return num2;
		}

		private int GetMaxReachableVersion()
		{
			int num = this.versionHistory.A().Id;
			int num2 = this.GetMaxVersionAfterRestart();
			App.Configuration.ResourceLoader m = SceneState.aM<App.Configuration.ResourceLoader>();
			string[] array = this.versionHistory.A(num);
			for (int i = 0; i < array.Length; i++)
			{
				string text = array[i];
				// For each name from versionHistory.A(num), m.g gives a value, and a negative one
				// skips the entry. Otherwise, if the entry's version from versionHistory.A(text,
				// out num) exceeds that value, the result is lowered to below it. Example: cap 15,
				// g returns 8 and the version is 11, so the result becomes 10.
				int num3 = m.g(text);
				if (num3 >= 0)
				{
					this.versionHistory.A(text, out num);
					if (num > num3 && num2 > num - 1)
					{
						num2 = num - 1;
					}
				}
			}
			return num2;
		}

		private string GetPlatformName()
		{
			// Only web player, Mac, Windows, Linux, iPhone and Android targets get a name. The
			// dashboard widget and the other listed targets give null silently, and unlisted
			// targets call Logger.j() first. A null name drops the p parameter from the download
			// query.
			switch (Core.Logger.C())
			{
			case MagicBuildTarget.WebPlayer:
			case MagicBuildTarget.WebPlayerStreamed:
				return "UnityWebPlayer";
			case MagicBuildTarget.DashboardWidget:
				break;
			case MagicBuildTarget.StandaloneOSXIntel:
				return "UnityMac";
			default:
				switch (Core.Logger.C())
				{
				case MagicBuildTarget.StandaloneWindows:
					return "UnityPc";
				case MagicBuildTarget.StandaloneLinux:
					return "UnityLinux";
				case MagicBuildTarget.iPhone:
					return "iPhone";
				case MagicBuildTarget.Android:
					return "Android";
				case MagicBuildTarget.PS3:
				case MagicBuildTarget.XBOX360:
				case MagicBuildTarget.Wii:
				case MagicBuildTarget.StandaloneBroadcom:
				case MagicBuildTarget.StandaloneGLESEmu:
				case MagicBuildTarget.NaCl:
					break;
				default:
					Logger.j();
					return null;
				}
				break;
			}
			return null;
		}

		private void LoadCachedHistory()
		{
			if (Logger.I() == MagicPlatform.WEBPLAYER)
			{
				return;
			}
			// Sources are tried in turn: CachedVersionHistory.xml in the cache folder, which
			// Tick() writes, then the compressed built-in resource, then a VersionHistory set up
			// by A(true, true, null). Each one passes through UpdateHistory, so any of them can
			// raise the cached version.
			string text = this.GetCacheFolder() + "/CachedVersionHistory.xml";
			if (File.Exists(text))
			{
                Core.Logger.B(LogCat.STREAMING, "UpdateManager.UpdateOrdered() - Version History loading from cache, path='" + text + "'", null);
				this.UpdateHistory(new VersionHistory(text));
			}
			if (this.versionHistory == null)
			{
				TextAsset textAsset = UnityEngine.Resources.Load("__VERSIONHISTORY__/clientversionhistory") as TextAsset;
				if (textAsset != null)
				{
					byte[] array = BundleCompression.A(textAsset.bytes);
                    Core.Logger.B(LogCat.STREAMING, "UpdateManager.UpdateOrdered() - Loading precached version history", null);
					this.UpdateHistory(new VersionHistory(array));
				}
				else
				{
                    Core.Logger.a("UpdateManager.UpdateOrdered() - failed to load precached version history __VERSIONHISTORY__/clientversionhistory", null);
					VersionHistory history = new VersionHistory();
					history.A(true, true, null);
					this.UpdateHistory(history);
				}
			}
			if (this.versionHistory == null)
			{
                Core.Logger.B(LogCat.STREAMING, "UpdateManager.UpdateOrdered() - No cached version history, UpdateManager not functional.", null);
			}
		}

		private XmlCachedVersionInfo LoadCachedVersionInfo()
		{
			XmlCachedVersionInfo xmlCachedVersionInfo = null;
			// Returns null when the folder or file is missing, when loading throws (the exception
			// is logged and dropped), or when the loaded object is not an XmlCachedVersionInfo.
			if (!Directory.Exists(this.GetCacheFolder()))
			{
				return null;
			}
			string text = this.GetCacheFolder() + "/cachedversion.xml";
			FileInfo fileInfo = new FileInfo(text);
			if (fileInfo.Exists)
			{
				try
				{
                    Core.Logger.B(LogCat.STREAMING, "UpdateManager.LoadCachedVersionInfo() - loading cached version info: " + text, null);
					xmlCachedVersionInfo = (XmlTools.LoadXml(text, null, true) as XmlCachedVersionInfo);
				}
				catch (Exception)
				{
                    Core.Logger.a(LogCat.STREAMING, "UpdateManager.LoadCachedVersionInfo() - unable to read cached version file: " + text, null);
				}
			}
			return xmlCachedVersionInfo;
		}

		private void SetCachedVersion(int q, bool r)
		{
			// Web player builds keep no record, so the call only logs.
			if (UnityEngine.Application.isWebPlayer)
			{
                Core.Logger.a("5", null);
				return;
			}
			if (this.cachedInfo == null)
			{
				this.cachedInfo = this.LoadCachedVersionInfo();
			}
			if (this.cachedInfo == null)
			{
				this.cachedInfo = new XmlCachedVersionInfo();
			}
			this.cachedInfo.Id = q;
			this.cachedInfo.SafeMode = r;
			// Stamping the running build's BuildId lets IsMainBundleUpdated detect a different
			// build on the next activation.
			this.cachedInfo.BuildId = SceneState.aM<AppConfig>().Wq.BuildId;
			if (!new DirectoryInfo(this.GetCacheFolder()).Exists)
			{
				Logger.CreateDirectory(this.GetCacheFolder());
			}
			string text = this.GetCacheFolder() + "/cachedversion.xml";
            Core.Logger.B(LogCat.STREAMING, "UpdateManager.SetCachedVersion() - saving new cached version info, id: " + this.cachedInfo.Id + " to: " + text, null);
			// Each change is saved at once, creating the cache folder first if it is missing.
			XmlTools.SaveXml(text, this.cachedInfo);
		}

		private void UpdateHistory(VersionHistory q)
		{
			this.versionHistory = q;
			// This only ever raises the version, and never in safe mode or the web player. For
			// example, cached 10 and reachable 12 saves 12, while reachable 9 leaves 10.
			if (Logger.I() != MagicPlatform.WEBPLAYER && !this.IsSafeMode())
			{
				int num = this.GetMaxReachableVersion();
				if (num > this.CurrentVersion())
				{
					this.SetCachedVersion(num, false);
				}
                Core.Logger.B(LogCat.STREAMING, "UpdateManager.UpdateHistory() - maxReachableVersion: " + num, null);
			}
		}

		public static string GetServerBaseUrl()
		{
			AppConfig config = SceneState.aM<AppConfig>();
			switch (Core.Logger.J())
			{
			case MagicUpdateServer.DEV:
				// A configured URL wins when it is non-empty; otherwise the built-in one is used.
				// DEV paths have no live or test segment. Unknown server kinds call Logger.j() and
				// give an empty string.
				return ServerUrl(config.Wq.BundleUrlDev, DevServerUrl) + "/" + config.Wr + "/" + config.w() + "/" + config.X();
			case MagicUpdateServer.LIVE:
				return ServerUrl(config.Wq.BundleUrlLiveAndTest, LiveServerUrl) + "/" + config.Wr + "/" + config.w() + "/live/" + config.X();
			case MagicUpdateServer.TEST:
				return ServerUrl(config.Wq.BundleUrlLiveAndTest, LiveServerUrl) + "/" + config.Wr + "/" + config.w() + "/test/" + config.X();
			default:
				Core.Logger.j();
				return string.Empty;
			}
		}

		/// <summary>
		/// The update server the build names, or the built-in one.
		/// </summary>
		private static string ServerUrl(string configured, string builtIn)
		{
			return string.IsNullOrEmpty(configured) ? builtIn : configured;
		}

		public string GetVersionDownloadUrl()
		{
			AppConfig config = SceneState.aM<AppConfig>();
			XmlBuildInfo buildInfo = SceneState.aM<AppConfig>().Wq;
			string edition = "UNKNOWN";
			// A missing build info calls Logger.j(), and both that case and a null DefaultEdition
			// leave the edition as UNKNOWN.
			if (buildInfo == null)
			{
				Core.Logger.j();
			}
			else
			{
				edition = buildInfo.DefaultEdition ?? edition;
			}
			string platform = this.GetPlatformName();
			string query;
			if (platform != null)
			{
				// Only DeviceId is URL-escaped; the other values go into the query as they are.
				// The session id makes each request URL different.
				query = string.Format("r={0}&d={1}&i={2}&p={3}&e={4}&h={5}", new object[]
				{
					CreateSessionId(),
					WWW.EscapeURL(Core.Logger.e().DeviceId),
					Core.Logger.f(),
					platform,
					edition,
					Core.Logger.e().EncodedInfo
				});
			}
			else
			{
				query = string.Format("r={0}&d={1}&i={2}&e={3}&h={4}", new object[]
				{
					CreateSessionId(),
					WWW.EscapeURL(Core.Logger.e().DeviceId),
					Core.Logger.f(),
					edition,
					Core.Logger.e().EncodedInfo
				});
			}
			// The requested file name is an underscore plus config.X() with the bundle extension,
			// placed under the server base URL.
			return GetServerBaseUrl() + "/_" + config.X() + ".txt.bin?" + query;
		}

		private string GetCacheFolder()
		{
			return Core.Logger.c() + "/UpdateManager";
		}

		private bool IsMainBundleUpdated()
		{
			ApplicationPlatform platform = Core.Logger.B();
			// Only standalone and mobile platforms check; on any other platform the build never
			// counts as updated.
			if (platform != ApplicationPlatform.STANDALONE && platform != ApplicationPlatform.MOBILE)
			{
				return false;
			}
			var cachedVersionInfo = this.GetCachedVersionInfo(false);
			if (cachedVersionInfo == null)
			{
				// No readable record counts as a new build, so OnActivate writes a fresh one.
				return true;
			}

			bool isDifferentBuild = false;
			isDifferentBuild = aM<AppConfig>().Wq.BuildId != cachedVersionInfo.BuildId;
			return isDifferentBuild;
		}

		public override void Tick()
		{
			base.Tick();
			// Only a finished request is handled, and download is cleared afterwards whether it
			// succeeded or not.
			if (this.download != null && this.download.isDone)
			{
				if (this.download.error == null)
				{
					try
					{
						byte[] bytes = this.download.bytes;
						byte[] data = BundleCompression.A(bytes);
                        Core.Logger.B(LogCat.STREAMING, "UpdateManager.UpdateOrdered() - creating VersionHistory from downloaded data\n" + Encoding.UTF8.GetString(data), null);
						VersionHistory history = new VersionHistory(data);
						// A history older than the build's main bundle version is neither applied
						// nor saved, and historyDownloaded keeps its value.
						if (history.A().Id < aM<AppConfig>().Wq.MainBundleVersion)
						{
                            Core.Logger.a(LogCat.STREAMING, "UpdateManager.UpdateOrdered() - old version file on server, last version " + history.A().Id, null);

						}
						else
						{
							this.UpdateHistory(history);
							this.historyDownloaded = true;
							if (Logger.I() != MagicPlatform.WEBPLAYER)
							{
								// The bytes are saved as received, before decompression.
								Logger.A(this.GetCacheFolder() + "/CachedVersionHistory.xml", bytes);
							}
						}
					}
					catch (Exception)
					{
                        Core.Logger.B(LogCat.STREAMING, "UpdateManager.UpdateOrdered() - could not parse downloaded version history", null);
						// Any exception while parsing, applying or saving clears the flag, so
						// SetOnlineMode returns NOT_INITIALIZED.
						this.historyDownloaded = false;
					}
				}
				else
				{
                    Core.Logger.B(LogCat.STREAMING, "UpdateManager.UpdateOrdered() - VersionHistory download failed", null);
				}
				this.download = null;
			}
		}
	}
}

/// <summary>
/// Disk record of the chosen content version. XmlSerializer writes it as a CachedVersionInfo
/// element, with Id and SafeMode as attributes and BuildId as a child element.
/// </summary>
[XmlType("CachedVersionInfo")]
public class XmlCachedVersionInfo
{
	[XmlAttribute]
	public int Id
	{
		get
		{
			return this.id;
		}
		set
		{
			this.id = value;
		}
	}

	[XmlAttribute]
	public bool SafeMode;

    public Guid BuildId;

    private int id;
}
