/// <summary>
/// Kind of game server (XmlAppServer.Type, XmlLocalSettingsApp.GsServer).
/// </summary>
public enum ServerType {
	LIVE = 0,
	DEV = 1
}
