using App.Configuration;
using App.Gameplay;
using App2;
using Startup;
using UnityEngine;

namespace i
{
	public class iC : SceneState
	{
		/// <summary>
		/// The quality configured for this device: by its model, else by its specs; null when
		/// none fits.
		/// </summary>
		public static XmlAppQuality aPn
		{
			get
			{
				XmlAppSectionDeviceQuality section = AppConfigLoader.GetSection<XmlAppSectionDeviceQuality>();

				if (section == null)
				{
					return null;
				}

				return section.GetQualityByDevice(SystemInfo.deviceModel)
					?? section.GetQualityBySpecs(SystemInfo.processorType, SystemInfo.processorFrequency, Screen.width, Screen.height);
			}
		}

		/// <summary>
		/// Selects the strings of the user's language
		/// </summary>
		public void ah()
		{
			StringTable.SetString("language", TickGuarded<UserConfigStore>().GetConfig().Language);
		}
	}
}
