namespace ClientUpdate {
	/// <summary>
	/// The watchdog plugin of the Linux player.
	/// </summary>
	public class WebPlatformPlugin : PlatformPluginBase {
	}
}
