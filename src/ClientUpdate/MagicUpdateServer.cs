namespace ClientUpdate {

	/// <summary>
	/// Which update server the client talks to (XmlLocalSettingsApp.GsUpdateServer).
	/// </summary>
	public enum MagicUpdateServer {
		DEV = 0,
		LIVE = 1,
		TEST = 2
	}
}
