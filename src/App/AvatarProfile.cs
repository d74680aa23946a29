/*
 * Reads and writes the current player's avatar choices as strings in the current profile's
 * Settings dictionary, through one lazily created instance. When a key is missing, the bike and
 * armor getters return fixed fallbacks. The dress getter returns the configured default when there
 * is one. Otherwise the dress, color and model getters pick a random value and store it, so later
 * reads return the same choice. Writes go through SetSetting, and the dress and model ranges come
 * from the edition read once in the constructor.
 */
using System;
using UnityEngine;

using Ads;
using Startup;

using App.States;
using i;

using Magic.Game.Common.Profile;

#region Assets/Script/Client/App/AvatarProfile.cs
namespace App
{
	public class AvatarProfile
	{
		public const string BikeKey = "Bike";
		public const string ArmorKey = "Armor";
		public const string DressKey = "Dress";
		public const string DressColorKey1 = "DressColor1";
		public const string DressColorKey2 = "DressColor2";
		public const string PlayerModelKey = "PlayerModel";
		
		private static AvatarProfile instance;
		
		/// <summary>
		/// These values hold when the edition has no DressConfiguration. A default of -1 sends
		/// GetDressId to its random branch, and a count of 1 makes every random pick 0.
		/// </summary>
		private int defaultDressId = -1, dressCount = 1, playerModelCount = 1;
		
		private System.Random random = new System.Random();
		
		private AvatarProfile()
		{
			// The cast throws InvalidCastException if the edition is another type. The values read
			// here stay fixed for the singleton's lifetime.
			XmlGameEdition edition = (XmlGameEdition)SceneState.TickGuarded<AppSettings>().edition;
			if (edition.DressConfiguration != null)
			{
				defaultDressId = edition.DressConfiguration.DefaultDressId;
				dressCount = edition.DressConfiguration.DressCount;
			}
			
			playerModelCount = edition.PlayerModelCount;
		}
		
		/// <summary>
		/// Calling each getter stores random colors, dress and model for any missing key. The bike
		/// and armor getters only return their fallbacks and write nothing.
		/// </summary>
		public void ApplyDefaults()
		{
			GetColorSetting(DressColorKey1);
			GetColorSetting(DressColorKey2);
			GetDressId();
			GetPlayerModel();
			GetBikeSetting();
			GetArmorSetting();
		}
		
		public static AvatarProfile Instance()
		{
			if (instance == null)
			{
				instance = new AvatarProfile();
			}
			
			return instance;
		}
		
		public string GetBikeSetting()
		{
			string bikeId = this.GetSetting(BikeKey);
			if (string.IsNullOrEmpty(bikeId))
			{
				bikeId = "bd"; // Don't use a random bike, fall back to this default one
			}
			
			return bikeId;
		}

		public string GetArmorSetting()
		{
			string armorId = this.GetSetting(ArmorKey);
			if (string.IsNullOrEmpty(armorId))
			{
				armorId = "default";
			}
			
			return armorId;
		}

		public Color GetColorSetting(string key)
		{
			XmlDictionary<string> settings = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().Settings;

			Color color = Color.white;
			if (settings.TryGetValue(key, out string colorString))
			{
				// If ColorFromString throws either exception, white is returned and the stored
				// string is left as it is, so every later read fails the same way.
				try
				{
					color = XmlProfile.ColorFromString(colorString);
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			else
			{
				// Random hue and saturation at full brightness, not the full rgba range
				float per1 = (float)random.NextDouble();
				float per2 = (float)random.NextDouble();
				color = new HsvColor(per1, per2, 1.0f).A();

				this.SetColorSetting(key, color);
			}

			return color;
		}

		public int GetDressId()
		{
			int dressId = 0;
			XmlDictionary<string> settings = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().Settings;
			if (settings.TryGetValue(DressKey, out string dressIdString))
			{
				try
				{
					dressId = int.Parse(dressIdString);
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			else if (defaultDressId >= 0)
			{
				// The configured default is returned but not written, so these players follow any
				// later change to the edition's default.
				dressId = defaultDressId;
			}
			else
			{
				// With dressCount 4, the draw times 3 lies in [0, 3), so rounding gives 0 to 3.
				// The values 0 and 3 each cover a band half as wide as 1 or 2.
				dressId = (int)(Mathf.Round((float)random.NextDouble() * (dressCount - 1)));
				this.SetDressId(dressId);
			}

			return dressId;
		}

		public int GetPlayerModel()
		{
			return this.GetIntSetting(PlayerModelKey, playerModelCount);
		}

		public void SetBike(string bikeId)
		{
			// The empty value is still written. GetBikeSetting then treats it like a missing key
			// and returns "bd".
			if (string.IsNullOrEmpty(bikeId)) Core.Logger.a("AvatarProfileTool: Writing empty bike to profile!");
			this.SetSetting(BikeKey, bikeId);
		}

		public void SetArmor(string armorId)
		{
			this.SetSetting(ArmorKey, armorId);
		}

		public void SetColorSetting(string key, Color color)
		{
			this.SetSetting(key, XmlProfile.ColorToString(color));
		}

		public void SetDressId(int dressId)
		{
			this.SetSetting(DressKey, dressId.ToString());
		}
		
		public void SetLocation(int location)
		{
			XmlProfile profile = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile();

			// Only a real change clears Player.OnlineSaved, so repeat calls with the same location
			// leave the flag alone.
			if (profile.Player.Location != location)
			{
				profile.Player.Location = location;
				profile.Player.OnlineSaved = false;
			}
		}

		public void SetPlayerModel(int model)
		{
			this.SetSetting(PlayerModelKey, model.ToString());
		}

		private int GetIntSetting(string key, int count)
		{
			int value = 0;

			XmlDictionary<string> settings = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().Settings;
			if (settings.TryGetValue(key, out string valueString))
			{
				try
				{
					value = int.Parse(valueString);
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			else
			{
				value = (int)(Mathf.Round((float)random.NextDouble() * (count - 1)));
				this.SetSetting(key, value.ToString() );
			}

			return value;
		}

		private string GetSetting(string key)
		{
			XmlDictionary<string> settings = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().Settings;
			if (settings.TryGetValue(key, out key))
			{
				return key;
			}
			else
			{
				return string.Empty;
			}
		}

		private void SetSetting(string key, string value)
		{
			XmlProfile xmlProfile = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile();
			// Rewriting an equal value leaves OnlineSaved untouched. A new key or a changed value
			// sets the flag to false.
			if (!xmlProfile.Settings.TryGetValue(key, out string current) || current != value)
			{
				xmlProfile.Settings[key] = value;
				xmlProfile.Settings.OnlineSaved = false;
			}
		}
	}
}
#endregion
