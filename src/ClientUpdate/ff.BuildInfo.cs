using UnityEngine;

namespace ClientUpdate {

	/// <summary>
	/// The build info the player ships with (Resources "BuildInfo", root element BuildInfo).
	/// </summary>
	public static class ff {

		public const string ResourcePath = "BuildInfo";

		private static XmlBuildInfo buildInfo;

		/// <summary>
		/// Loaded once; a missing or unreadable resource is logged and gives null.
		/// </summary>
		public static XmlBuildInfo A() {
			if (buildInfo == null) {
				TextAsset asset = Resources.Load(ResourcePath) as TextAsset;
				if (asset == null) {
					Core.Logger.LogError("build info " + ResourcePath + " not found in Resources");
					return null;
				}
				buildInfo = XmlTools.LoadXmlFromString(asset.text, typeof(XmlBuildInfo), true) as XmlBuildInfo;
			}
			return buildInfo;
		}
	}
}
