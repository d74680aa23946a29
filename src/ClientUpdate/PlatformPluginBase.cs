namespace ClientUpdate {
	/// <summary>
	/// The desktop game's link to the launcher's watchdog process, through the watchdog plugin. The
	/// watchdog hands the game its launch settings as named values (game, edition, installation,
	/// language, testserver, pluginmode).
	/// </summary>
	public abstract class PlatformPluginBase {
		/// <summary>
		/// Opens the plugin; false when there is no watchdog to work with.
		/// </summary>
		public bool Initialize() {
			return Plugins.Watchdog.WatchdogPlugin.Initialize(GetType().Name);
		}

		public void Shutdown() {
			Plugins.Watchdog.WatchdogPlugin.Shutdown();
		}

		public bool Connect() {
			return Plugins.Watchdog.WatchdogPlugin.Connect();
		}

		public void Update() {
			Plugins.Watchdog.WatchdogPlugin.Update();
		}

		public string GetValue(string key) {
			return Plugins.Watchdog.WatchdogPlugin.GetValue(key);
		}

		public string a(string key) {
			return GetValue(key);
		}
	}
}
