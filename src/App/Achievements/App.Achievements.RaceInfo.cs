/*
 * Holds the racers of one race and the ghost entries it replays. skiers keeps one SkierEntry per
 * racer, and AddSkier with isLeader also records that skier's setup as LeaderRank. Ghost entries
 * live in two lists: activeEntries are in use now, while SetPending stages a new set in
 * pendingEntries and raises the NeedsReload flag until Commit moves the set across.
 */
using System.Collections.Generic;
using Core;
using Client;
using App2;

namespace App.Achievements
{
	public class RaceInfo
	{
		public bool IsFinished;

		public List<Ghost.GhostEntryData> activeEntries = new List<Ghost.GhostEntryData>();

		private List<RaceInfo.SkierEntry> skiers = new List<RaceInfo.SkierEntry>();

		private List<Ghost.GhostEntryData> pendingEntries = new List<Ghost.GhostEntryData>();

		public QualifyingEntry.RaceSetupInfo LeaderRank;

		private bool hasPendingEntries;

		/// <summary>
		/// True while a pending set waits for Commit, so the next race reloads its ghosts.
		/// </summary>
		public bool NeedsReload
		{
			get
			{
				return this.hasPendingEntries;
			}
			set
			{
				this.hasPendingEntries = value;
			}
		}

		public int Count()
		{
			return this.skiers.Count;
		}

		public RaceInfo.SkierEntry AddSkier(Ghost.GhostEntryData skier, int skierId, bool isLeader)
		{
			RaceInfo.SkierEntry entry = new RaceInfo.SkierEntry(skier, skierId, isLeader);
			this.skiers.Add(entry);
			if (isLeader)
			{
				this.LeaderRank = skier.SetupInfo;
			}
			return entry;
		}

		public void AddEntry(Ghost.GhostEntryData entry)
		{
			// Entries with null or empty RecordData are dropped.
			if (!string.IsNullOrEmpty(entry.RecordData))
			{
				this.activeEntries.Add(entry);
			}
		}

		public void Clear()
		{
			this.skiers.Clear();
			this.activeEntries.Clear();
			this.pendingEntries.Clear();
			this.hasPendingEntries = false;
		}

		public RaceInfo.SkierEntry GetSkierEntry(int index)
		{
			return this.skiers[index];
		}

		/// <summary>
		/// Returns -1 and logs a warning for a negative id or one that no skier has.
		/// </summary>
		public int FindSkierIndex(int skierId)
		{
			if (skierId >= 0)
			{
				for (int i = 0; i < this.skiers.Count; i++)
				{
					if (this.skiers[i].SkierId == skierId)
					{
						return i;
					}
				}
			}
			Logger.Warn("RaceInfo: index for skier found.", null);
			return -1;
		}

		public QualifyingEntry.RaceSetupInfo GetSkierRank(int skierId)
		{
			if (skierId >= 0)
			{
				foreach (RaceInfo.SkierEntry entry in this.skiers)
				{
					if (entry.SkierId == skierId)
					{
						return entry.Entry.SetupInfo;
					}
				}
			}
			Logger.Warn("RaceInfo: no rank info found for skier.", null);
			// Unknown or negative ids get a new default RaceSetupInfo instead of null.
			return new QualifyingEntry.RaceSetupInfo();
		}

		public void Commit()
		{
			// Commit copies the pending entries as they are, without the RecordData filter that
			// AddEntry applies; with no pending set it does nothing.
			if (this.hasPendingEntries)
			{
				this.hasPendingEntries = false;
				this.activeEntries.Clear();
				this.activeEntries.AddRange(this.pendingEntries);
				this.pendingEntries.Clear();
			}
		}

		/// <summary>
		/// Doesn't raise the pending flag, so Commit moves these entries only once NeedsReload is
		/// set, and a later SetPending clears them.
		/// </summary>
		public void QueuePending(Ghost.GhostEntryData entry)
		{
			this.pendingEntries.Add(entry);
		}

		public void SetPending(List<Ghost.GhostEntryData> entries)
		{
			this.pendingEntries.Clear();
			this.hasPendingEntries = true;
			// A null list still raises the flag, so the next Commit empties activeEntries.
			if (entries == null)
			{
				return;
			}
			this.pendingEntries.AddRange(entries);
		}

		public void ClearSkiers()
		{
			this.skiers.Clear();
		}

		/// <summary>
		/// Drops any pending set and refills activeEntries through AddEntry, so entries with empty
		/// records are filtered out.
		/// </summary>
		public void ReplaceEntries(List<Ghost.GhostEntryData> entries)
		{
			this.pendingEntries.Clear();
			this.hasPendingEntries = false;
			this.activeEntries.Clear();
			if (entries == null)
			{
				return;
			}
			foreach (Ghost.GhostEntryData entry in entries)
			{
				this.AddEntry(entry);
			}
		}

		public void SetLeaderRank(QualifyingEntry.RaceSetupInfo rankInfo)
		{
			this.LeaderRank = rankInfo;
			// Updates the setup of every leader entry, not only the first.
			foreach (RaceInfo.SkierEntry entry in this.skiers)
			{
				if (entry.IsLeader)
				{
					entry.Entry.SetupInfo = rankInfo;
				}
			}
		}

		public class SkierEntry
		{
			public Ghost.GhostEntryData Entry;

			public RaceRecord Record;

			public bool IsLeader;

			public int SkierId;

			public SkierEntry(Ghost.GhostEntryData skier, int skierId, bool isLeader)
			{
				this.Entry = skier;
				this.SkierId = skierId;
				this.IsLeader = isLeader;
				RaceRecord.TryLoad(skier.RecordData, out this.Record);
				// Trainer entries get the translated "Trainer" text as both their track name and
				// their setup name.
				if (this.Entry.IsTrainer)
				{
					this.Record.Track.TrackName = StringTable.Translate("Trainer");
					this.Entry.SetupInfo.Name = StringTable.Translate("Trainer");
				}
			}
		}
	}
}
