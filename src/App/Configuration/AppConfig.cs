using System.Linq;
using App2;
using ClientUpdate;
using Startup;

namespace App.Configuration {

	/// <summary>
	/// The application's settings: the build info the player ships with (Wq), the game settings
	/// (WS) and game id (Wr) chosen for this run, and, once the AppConfig bundle is read, the
	/// package (Ws) and edition. Ads.AppSettings derives from it and is the instance in use.
	/// </summary>
	public class AppConfig : SceneState {

		/// <summary>
		/// Build info.
		/// </summary>
		public XmlBuildInfo Wq;

		/// <summary>
		/// The package the game runs as (from AppSectionPackages).
		/// </summary>
		public XmlAppPackage Ws;

		/// <summary>
		/// Game settings.
		/// </summary>
		public XmlGameSettingsBase WS;

		/// <summary>
		/// Game id.
		/// </summary>
		public string Wr;

		public AppConfig() {
		}

		public XmlGameSettingsBase Settings {
			get { return this.WS; }
		}

		public string GameId {
			get { return this.Wr; }
		}

		/// <summary>
		/// The build info under the name the credits use.
		/// </summary>
		public XmlBuildInfo Project {
			get { return this.Wq; }
		}

		public override void OnActivate() {
			base.OnActivate();
			this.Wq = ff.A();
			this.A();
		}

		/// <summary>
		/// Chooses the game settings for this run: by default those the build was made with.
		/// </summary>
		public virtual void A() {
			if (this.WS == null && this.Wq != null) {
				this.WS = this.Wq.GameSettings;
			}
		}

		/// <summary>
		/// The package id, part of the update server's paths.
		/// </summary>
		public string X() {
			return this.WS == null ? null : this.WS.PackageId;
		}

		/// <summary>
		/// The build target's name, part of the update server's paths.
		/// </summary>
		public string w() {
			return Core.Logger.C().ToString();
		}

		/// <summary>
		/// The address of game server number index for the chosen server type (GsServer): from
		/// the version history when it names servers, else from the package. Null when there is
		/// none.
		/// </summary>
		public string b(int index) {
			XmlAppServer[] servers = SceneState.TickGuarded<UpdateManager>().GetDepth();
			if (servers == null && this.Ws != null) {
				servers = this.Ws.Servers;
			}
			ServerType type = (ServerType)Core.Logger.g().GsServer;
			XmlAppServer server = servers == null ? null : servers.FirstOrDefault(x => x.Type == type);
			if (server == null || server.UrlList == null) {
				Core.Logger.LogError("no game server of type " + type + " configured");
				return null;
			}
			string[] urls = server.UrlList.Split(new[] { ',', ' ', '\n', '\r', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
			if (index < 0 || index >= urls.Length) {
				Core.Logger.LogError("game server " + index + " of type " + type + " not configured");
				return null;
			}
			return urls[index];
		}

		/// <summary>
		/// Called once the AppConfig bundle is read: picks the package for the game settings'
		/// package id and the edition (the settings' only edition, else the build's default).
		/// </summary>
		public void Finish() {
			XmlAppSectionPackages packages = AppConfigLoader.GetSection<XmlAppSectionPackages>();
			string packageId = this.X();
			if (packages == null || packageId == null) {
				AppContext.H("no package configured");
				return;
			}
			this.Ws = packages.GetPackageTemplate(Core.Logger.C(), packageId);
			if (this.Ws == null) {
				AppContext.H("package " + packageId + " is not defined for " + Core.Logger.C());
				return;
			}
			string edition = this.WS.GetDefaultEdition();
			if (edition == null && this.Wq != null) {
				edition = this.Wq.DefaultEdition;
			}
			Ads.AppSettings settings = this as Ads.AppSettings;
			if (settings != null) {
				settings.SetEdition(edition);
			}
		}
	}
}
