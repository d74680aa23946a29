/*
 * Holds an offline profile's achievement state in serialized strings plus two lazily built
 * in-memory views. TempTriggered encodes the set of triggered achievement ids, and Progress the
 * per-id progress totals, each as Base64 of UTF-8 text. Each view is parsed from its string on
 * first use. After that the view is the source, and every change rewrites its string. Progress
 * changes are also saved through OfflineProfileStore.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

using ProtoBuf;

namespace Magic.Game.Common.Profile
{
	[XmlType("Achievements")]
	[ProtoContract]
	public class XmlAchievements
	{
		[ProtoMember(2)]
		[XmlAttribute]
		public string Encoded;

		[ProtoMember(3)]
		[XmlAttribute]
		public string Progress;

		[XmlAttribute]
		[ProtoMember(1)]
		public string TempTriggered;

		/// <summary>
		/// Null until first use, when it is loaded from TempTriggered; later assignments to
		/// TempTriggered are not re-read.
		/// </summary>
		private HashSet<int> triggeredAchievements;

		private Dictionary<int, int> triggeredProgress;

		/// <summary>
		/// Only a new id rewrites TempTriggered, as every id followed by ";". For example, {3, 7}
		/// becomes "3;7;" before Base64. No SaveConfig call is made here.
		/// </summary>
		public void AddTriggeredAchievement(int type)
		{
			this.ensureTriggeredAchievements();
			if(!triggeredAchievements.Contains(type))
			{
				triggeredAchievements.Add(type);

				string list = string.Empty;
				foreach(int id in triggeredAchievements)
				{
					list = list + id + ";";
				}
				TempTriggered = Convert.ToBase64String(Encoding.UTF8.GetBytes(list));
			}
		}

		/// <summary>
		/// Adds value to the stored total, or starts the total at value, and returns it. For
		/// example, a total of 4 plus 3 gives 7, which is then saved.
		/// </summary>
		public int AddTriggeredProgress(int id, int value)
		{
			this.ensureTriggeredProgress();

			int total;
			if(triggeredProgress.TryGetValue(id, out total))
			{
				total += value;
				triggeredProgress[id] = total;
			}
			else
			{
				total = value;
				triggeredProgress.Add(id, total);
			}
			global::Core.Logger.A(LogCat.ACHIEVEMENTS, "Adding progress for " + id + ", overall value: " + triggeredProgress[id]);

			this.saveTriggeredProgress();
			return total;
		}

		public void ClearTriggered()
		{
			// Only progress is cleared; TempTriggered and the triggered set stay as they are.
			this.ensureTriggeredProgress();
			// The dictionary is cleared and Progress is rewritten and saved.
			triggeredProgress.Clear();
			this.saveTriggeredProgress();
		}

		public HashSet<int> GetTempTriggeredAchievements()
		{
			this.ensureTriggeredAchievements();
			return triggeredAchievements;
		}

		public int GetTriggeredProgress(int id)
		{
			this.ensureTriggeredProgress();

			int value;
			if(triggeredProgress.TryGetValue(id, out value))
				return value;
			// -1 means the id has no progress entry.
			return -1;
		}

		public bool HasTriggeredAchievement(int id)
		{
			return GetTempTriggeredAchievements().Contains(id);
		}

		public void RemoveTriggeredProgress(int id)
		{
			this.ensureTriggeredProgress();
			global::Core.Logger.A(LogCat.ACHIEVEMENTS, "removing progress for: " + id);
			triggeredProgress.Remove(id);
			this.saveTriggeredProgress();
		}

		private void ensureTriggeredAchievements()
		{
			if(triggeredAchievements == null)
			{
				triggeredAchievements = new HashSet<int>();
				this.loadTriggeredAchievements();
			}
		}

		private void ensureTriggeredProgress()
		{
			if(triggeredProgress == null)
			{
				triggeredProgress = new Dictionary<int, int>();
				this.loadTriggeredProgress();
			}
		}

		private void loadTriggeredAchievements()
		{
			triggeredAchievements.Clear();
			if(string.IsNullOrEmpty(TempTriggered))
				return;

			string list = Encoding.UTF8.GetString(Convert.FromBase64String(TempTriggered));
			foreach(string entry in list.Split(';'))
			{
				// The trailing ";" leaves an empty last entry, which is skipped.
				if(entry.Length > 0)
				{
					triggeredAchievements.Add(Convert.ToInt32(entry));
				}
			}
		}

		private void loadTriggeredProgress()
		{
			triggeredProgress.Clear();
			if(string.IsNullOrEmpty(Progress))
				return;

			string list = Encoding.UTF8.GetString(Convert.FromBase64String(Progress));
			foreach(string entry in list.Split(';'))
			{
				// An entry loads only when splitting on '-' yields exactly two fields; any other
				// entry is skipped. Convert.ToInt32 throws FormatException on non-numeric fields.
				string[] pair = entry.Split('-');
				if(pair.Length == 2)
				{
					triggeredProgress.Add(Convert.ToInt32(pair[0]), Convert.ToInt32(pair[1]));
				}
			}
		}

		/// <summary>
		/// Writes "id-total;" per key, for example {5: 2} becomes "5-2;", then Base64-encodes it
		/// and calls SaveConfig on OfflineProfileStore.
		/// </summary>
		private void saveTriggeredProgress()
		{
			string list = string.Empty;
			foreach(int id in triggeredProgress.Keys)
			{
				list = list + id + "-" + triggeredProgress[id] + ";";
			}
			Progress = Convert.ToBase64String(Encoding.UTF8.GetBytes(list));

			global::Startup.SceneState.aM<global::App.States.OfflineProfileStore>().SaveConfig();
		}
	}
}
