/*
 * Static front for one configuration set keyed by the AppConfigLoader type: each call forwards to
 * the shared ConfigManager, which reads section files from AppConfigPath in the editor or from the
 * AppConfig bundle in a player. Before Load or Reload, GetSection and HasSection find nothing and
 * log an error.
 */
namespace App.Configuration {
	public class AppConfigLoader {

		public const string AppConfigPath = "Assets/AppConfig";

		///////////////////////////////////////////////////////////////////////////

		public static bool IsLoaded {
			get { return ConfigManager.Instance.IsRegistered<AppConfigLoader>(); }
		}

		/// <summary>
		/// Same effect as Reload, since Load also passes reload as true and so re-reads an already
		/// registered config.
		/// </summary>
		public static void Load(bool logErrors = true) {
			ConfigManager.Instance.Load<AppConfigLoader>(AppConfigPath, "AppConfig", null, logErrors);
		}

		public static T GetSection<T>() where T : XmlSection {
			return ConfigManager.Instance.GetSection<T>(typeof(AppConfigLoader));
		}

		public static bool HasSection<T>() where T : XmlSection {
			return ConfigManager.Instance.HasSection<T>(typeof(AppConfigLoader));
		}

		public static void Reload(bool logErrors = true) {
			// Registers on first use. An already loaded config is read again, because
			// reload is true.
			ConfigManager.Instance.Register<AppConfigLoader>(AppConfigPath, "AppConfig", null, logErrors, true);
		}

		/// <summary>
		/// On an already registered config only the path changes and the bundle name from Load
		/// stays. On first use no bundle or content list is set, so a player loads no sections.
		/// </summary>
		public static void LoadFrom(string path, bool logErrors) {
			ConfigManager.Instance.Load<AppConfigLoader>(path, null, null, logErrors);
		}

		public static void Save<T>(T section) where T : XmlSection {
			ConfigManager.Instance.Save<AppConfigLoader>(section);
		}
	}
}
