/*
 * Holds a rider's look and gear, serialized with protobuf-net. When built from a profile
 * dictionary, it parses two colours, a dress id and the bike and armour ids, then looks the bike
 * and armour up in the XmlEconomy config. For serialization, BeforeSerialize turns the colours
 * into RGB float arrays and the gear into ids, and AfterSerialize clears them again.
 * AfterDeserialize rebuilds the Unity colours and looks the gear up by id.
 */
using ProtoBuf;
using Magic.Game.Common.Profile;
using System;
using System.Runtime.Serialization;
using Core;
using App.Configuration;
using App.Gameplay;
using Startup;

namespace App.Achievements
{
	[ProtoContract]
	public class RiderAppearance : PhysicsSettings
	{
		[ProtoMember(3)]
		private float[] secondaryColorValues;

		[ProtoMember(2)]
		private float[] primaryColorValues;

		[ProtoMember(4)]
		public int DressId;

		public UnityEngine.Color PrimaryColor;

		public UnityEngine.Color SecondaryColor;

		[ProtoMember(6)]
		private string armorId;

		[ProtoMember(5)]
		private string bikeId;

		public RiderAppearance()
		{
		}

		public RiderAppearance(XmlDictionary<string> values)
		{
			if (values.TryGetValue("DressColor1", out var str))
			{
				try
				{
					// A colour string that throws FormatException or OverflowException is ignored,
					// and the colour keeps its default.
					this.PrimaryColor = XmlProfile.ColorFromString(str);
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			if (values.TryGetValue("DressColor2", out var str2))
			{
				try
				{
					this.SecondaryColor = XmlProfile.ColorFromString(str2);
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			if (values.TryGetValue("Dress", out var str3))
			{
				// A dress value that doesn't parse leaves DressId at 0.
				int.TryParse(str3, out this.DressId);
			}
			// A missing or empty bike id falls back to "bd".
			if (!values.TryGetValue("Bike", out this.bikeId))
			{
				this.bikeId = "bd";
			}
			if (string.IsNullOrEmpty(this.bikeId))
			{
				this.bikeId = "bd";
			}
			this.Bike = AppConfigLoader.GetSection<XmlEconomy>().Bikes.Find(new Predicate<XmlEconomyBike>(this.IsConfiguredBike));
			if (this.Bike == null)
			{
				Logger.Write("could not find bike '" + this.bikeId + "' in XmlEconomy");
			}
			HealthEconomy economy = SceneState.Get<HealthEconomy>();
			// While the economy is running, its current armour is used instead of the dictionary;
			// otherwise "Armor" is read, with "default" as the fallback.
			if (economy.IsRunning())
			{
				this.Armor = economy.CurrentArmor();
				this.armorId = this.Armor.Id;
				Logger.Log(LogCat.GAMEPLAY, "armor for this biker: " + this.armorId);
			}
			else
			{
				if (!values.TryGetValue("Armor", out this.armorId))
				{
					this.armorId = "default";
				}
				this.Armor = AppConfigLoader.GetSection<XmlEconomy>().Armors.Find(new Predicate<XmlEconomyArmor>(this.IsConfiguredArmor));
				if (this.Armor == null)
				{
					Logger.Write("could not find armor '" + this.armorId + "' in XmlEconomy");
				}
			}
		}

		[OnDeserialized]
		private void AfterDeserialize()
		{
			// Alpha isn't stored; the three-argument Unity Color sets it to 1.
			this.PrimaryColor = new UnityEngine.Color(this.primaryColorValues[0], this.primaryColorValues[1], this.primaryColorValues[2]);
			this.SecondaryColor = new UnityEngine.Color(this.secondaryColorValues[0], this.secondaryColorValues[1], this.secondaryColorValues[2]);
			this.secondaryColorValues = null;
			this.primaryColorValues = null;
			this.Bike = AppConfigLoader.GetSection<XmlEconomy>().Bikes.Find(new Predicate<XmlEconomyBike>(this.IsSavedBike));
			this.Armor = AppConfigLoader.GetSection<XmlEconomy>().Armors.Find(new Predicate<XmlEconomyArmor>(this.IsSavedArmor));
			this.bikeId = string.Empty;
			this.armorId = string.Empty;
		}

		[OnSerialized]
		private void AfterSerialize()
		{
			this.primaryColorValues = null;
			this.secondaryColorValues = null;
			this.armorId = string.Empty;
			this.bikeId = string.Empty;
		}

		[OnSerializing]
		private void BeforeSerialize()
		{
			this.primaryColorValues = new float[]
			{
				this.PrimaryColor.r,
				this.PrimaryColor.g,
				this.PrimaryColor.b
			};
			this.secondaryColorValues = new float[]
			{
				this.SecondaryColor.r,
				this.SecondaryColor.g,
				this.SecondaryColor.b
			};
			// Requires Bike and Armor to be set; if either is null, reading its Id throws.
			this.bikeId = this.Bike.Id;
			this.armorId = this.Armor.Id;
		}

		private bool IsConfiguredBike(XmlEconomyBike bike)
		{
			// Matching ignores case under the current culture; the Configured and Saved pairs
			// compare the same way.
			return bike.Id.Equals(this.bikeId, StringComparison.CurrentCultureIgnoreCase);
		}

		private bool IsConfiguredArmor(XmlEconomyArmor armor)
		{
			return armor.Id.Equals(this.armorId, StringComparison.CurrentCultureIgnoreCase);
		}

		private bool IsSavedBike(XmlEconomyBike bike)
		{
			return bike.Id.Equals(this.bikeId, StringComparison.CurrentCultureIgnoreCase);
		}

		private bool IsSavedArmor(XmlEconomyArmor armor)
		{
			return armor.Id.Equals(this.armorId, StringComparison.CurrentCultureIgnoreCase);
		}

		public XmlEconomyBike Bike;

		public XmlEconomyArmor Armor;
	}
}
