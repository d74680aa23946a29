/*
 * Loads and stores the user configuration as an XmlUserConfig through PersistentConfig.
 */
using Ads;
using Magic.Game.Common.User;
namespace App.Gameplay {
	public class UserConfigStore : PersistentConfig<XmlUserConfig> {
	}
}
