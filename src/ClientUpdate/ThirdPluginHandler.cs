namespace ClientUpdate {
	/// <summary>
	/// PluginState makes one once the watchdog link is up; nothing in the code uses it further, so it
	/// holds nothing.
	/// </summary>
	public class ThirdPluginHandler {
	}
}
