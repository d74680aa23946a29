namespace ClientUpdate {
	/// <summary>
	/// The watchdog plugin of the Mac player.
	/// </summary>
	public class AndroidPlatformPlugin : PlatformPluginBase {
	}
}
