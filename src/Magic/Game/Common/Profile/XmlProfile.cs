/*
 * Serializable login profile: the player record plus Controls and Settings string dictionaries.
 * Per-private-tournament start limits live in one Settings entry: Base64 of UTF-8
 * "ptId,startsLeft" pairs joined by ";". LoadRestrictions parses that entry on every call, and
 * SavePtRestrictions rewrites it and then saves the ProfileStore config. Static helpers convert
 * colors to and from "r-g-b" text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

using ProtoBuf;

using UnityEngine;

namespace Magic.Game.Common.Profile
{
	[XmlType("Profile")]
	[ProtoContract]
	public class XmlProfile
	{
		private const string PT_STARTS_LEFT_KEY = "PtStartsLeft";

		[ProtoMember(2)]
		public XmlPlayer Player;

		[ProtoMember(1)]
		public XmlDictionary<string> Controls = new XmlDictionary<string>();

		/// <summary>
		/// Backing field of Settings, serialized through the property rather than directly.
		/// </summary>
		private XmlDictionary<string> settings = new XmlDictionary<string>();

		public XmlProfile()
		{
		}

		public XmlProfile(string nickname, string encodedPwd)
		{
			Player = new XmlPlayer() { Nickname = nickname, Password = encodedPwd };
		}

		public XmlProfile(string nickname, string socialId, SocialNetworkType socialNetworkType)
		{
			Player = new XmlPlayer() { Nickname = nickname, SocialId = socialId, SocialNetworkType = (int)socialNetworkType };
		}

		[XmlIgnore]
		public bool IsDefaultProfile
		{
			get { return Player.Nickname == "DefaultUser"; }
		}

		[ProtoMember(3)]
		public XmlDictionary<string> Settings
		{
			get
			{
				return settings;
			}
			// On assignment, for example during deserialization, a non-empty starts-left entry
			// from the old dictionary is copied over the new one, so the local value survives
			// replacement. An absent or empty old value leaves the new dictionary untouched.
			set
			{
				string startsLeft = null;
				if(settings != null)
				{
					settings.TryGetValue(PT_STARTS_LEFT_KEY, out startsLeft);
				}

				settings = value;

				if(!string.IsNullOrEmpty(startsLeft))
				{
					settings[PT_STARTS_LEFT_KEY] = startsLeft;
				}
			}
		}

		/// <summary>
		/// Parses "r-g-b" text; missing or unparsable parts become 1, so "0.5-x" gives (0.5, 1, 1).
		/// Text without "-" gives white. Alpha is always 1.
		/// </summary>
		public static Color ColorFromString(string colorString)
		{
			if(string.IsNullOrEmpty(colorString) || !colorString.Contains("-"))
			{
				global::Core.Logger.a("ColorFromString: Error - corrupt colorString: '" + colorString + "'", null);
				return Color.white;
			}

			string[] parts = colorString.Split('-');
			List<float> values = new List<float>();
			for(int i = 0; i < 3; i++)
			{
				float value;
				if(parts.Length > i && float.TryParse(parts[i], out value))
				{
					values.Add(value);
				}
				else
				{
					values.Add(1f);
				}
			}
			return new Color(values[0], values[1], values[2], 1f);
		}

		public static string ColorToString(Color c)
		{
			// Inverse of ColorFromString; alpha is dropped.
			return c.r + "-" + c.g + "-" + c.b;
		}

		public PtRestrictions GetRestrictions(int privateTournamentId)
		{
			PtRestrictions restriction = null;
			Dictionary<int, PtRestrictions> restrictions = LoadRestrictions();
			if(restrictions.ContainsKey(privateTournamentId))
			{
				restriction = restrictions[privateTournamentId];
			}
			return restriction;
		}

		/// <summary>
		/// Returns an empty dictionary when the entry is absent. Entries of two characters or fewer
		/// are skipped, since the shortest pair "1,1" has three. Entries without exactly two fields
		/// are skipped too. A duplicate id makes Add throw ArgumentException.
		/// </summary>
		public Dictionary<int, PtRestrictions> LoadRestrictions()
		{
			Dictionary<int, PtRestrictions> restrictions = new Dictionary<int, PtRestrictions>();

			string encoded = null;
			Settings.TryGetValue(PT_STARTS_LEFT_KEY, out encoded);
			if(string.IsNullOrEmpty(encoded))
				return restrictions;

			string decoded = Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
			foreach(string entry in decoded.Split(';'))
			{
				if(entry.Length <= 2)
					continue;

				string[] fields = entry.Split(',');
				if(fields.Length == 2)
				{
					PtRestrictions restriction = new PtRestrictions() { PtId = Convert.ToInt32(fields[0]), NumStartsLeft = Convert.ToInt32(fields[1]) };
					restrictions.Add(restriction.PtId, restriction);
				}
			}
			return restrictions;
		}

		public void SavePtRestrictions(IEnumerable<PtRestrictions> restrictions)
		{
			StringBuilder builder = new StringBuilder();
			bool first = true;
			foreach(PtRestrictions restriction in restrictions)
			{
				if(!first)
				{
					builder.Append(";");
				}
				first = false;
				builder.Append(restriction.ToString());
			}

			Settings[PT_STARTS_LEFT_KEY] = Convert.ToBase64String(Encoding.UTF8.GetBytes(builder.ToString()));
			// Settings.OnlineSaved is set to false, marking the settings as changed since they
			// were last saved online.
			Settings.OnlineSaved = (global::Core.ProtoNullable<bool>)false;

			global::Startup.SceneState.aM<global::App.States.ProfileStore>().SaveConfig();
		}

		public int StartsLeft(int privateTournamentId)
		{
			// A tournament without a restriction entry reports one start left.
			int startsLeft = 1;
			Dictionary<int, PtRestrictions> restrictions = LoadRestrictions();
			if(restrictions.ContainsKey(privateTournamentId))
			{
				PtRestrictions restriction = restrictions[privateTournamentId];
				startsLeft = restriction == null ? 1 : restriction.NumStartsLeft;
			}
			return startsLeft;
		}

		public bool HasPtRestrictions(int ptId)
		{
			return LoadRestrictions().ContainsKey(ptId);
		}

		/// <summary>
		/// Decrements one tournament's count and writes back the whole set, so "7,3" is saved as
		/// "7,2". Nothing changes for an id without an entry.
		/// </summary>
		public void UpdatePtRestrictions(int tournamentId)
		{
			Dictionary<int, PtRestrictions> restrictions = LoadRestrictions();
			if(restrictions.ContainsKey(tournamentId))
			{
				restrictions[tournamentId].NumStartsLeft--;
				SavePtRestrictions(restrictions.Values);
			}
		}

		public class PtRestrictions
		{
			public int NumStartsLeft { get; set; }

			public int PtId { get; set; }

			public override string ToString()
			{
				return PtId + "," + NumStartsLeft;
			}
		}
	}
}
