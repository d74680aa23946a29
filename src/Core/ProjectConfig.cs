/*
 * Gives a second configuration set, keyed by ProjectConfig, with folder ProjectOptions in the
 * editor and sections named by the content list at ProjectConfigPath in a player.
 * GetProjectSection registers without reloading, so only the first call loads.
 */
using System;
using System.Collections.Generic;
using App.Configuration;

namespace Core {

	public class ProjectConfig {

		public const string ProjectSectionName = "ProjectOptions";
		public const string ProjectConfigPath = "Assets/Resources/__CONFIG_PROJECT__.xml";
		public const string ProjectConfigBase = "Assets/Resources/__CONFIG_PROJECT__";

		///////////////////////////////////////////////////////////////////////////

		public static void Load(bool logErrors = true) {
			ConfigManager.Instance.Load<ProjectConfig>(ProjectSectionName, null, ProjectConfigPath, logErrors);
		}

		public static T GetProjectSection<T>() where T : XmlSection {
			ConfigManager.Instance.Register<ProjectConfig>(ProjectSectionName, null, ProjectConfigPath, true, false);

			T section;
			if (ConfigManager.Instance.HasSection<T>(typeof(ProjectConfig))) {
				section = ConfigManager.Instance.GetSection<T>(typeof(ProjectConfig));
			} else {
				// A missing section type is built with its parameterless constructor and saved.
				// Outside the editor Save returns at once, so each call builds a fresh default.
				section = Activator.CreateInstance(typeof(T)) as T;
				Save(section);
			}
			return section;
		}

		public static void LoadFromBytes(IEnumerable<byte[]> data, bool logErrors = true) {
			ConfigManager.Instance.LoadFromBytes<ProjectConfig>(data, logErrors);
		}

		public static void Save(XmlSection section) {
			ConfigManager.Instance.Save<ProjectConfig>(section);
		}

		public static void SaveLocalSettings() {
			Save(GetProjectSection<XmlLocalSettingsAppShared>());
		}
	}
}
