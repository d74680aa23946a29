namespace ClientUpdate {
	/// <summary>
	/// The watchdog plugin of the Windows player.
	/// </summary>
	public class IosPlatformPlugin : PlatformPluginBase {
	}
}
