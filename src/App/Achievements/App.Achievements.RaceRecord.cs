/*
 * Race data serialized with protobuf-net; it adds checkpoint times, telemetry, laps, penalties, a
 * platform code, the game mode and the best speed and distance to the RaceData base. The full
 * constructor sets PlatformCode from the build target, and TryLoad parses a record from a base64
 * string through RaceData.CreateFromString.
 */
using System.Collections.Generic;
using Magic.Game.Common.User;
using Core;
using ProtoBuf;
using Client;
using App.Gameplay;

namespace App.Achievements
{
	[ProtoContract]
	public class RaceRecord : RaceData
	{
		public RaceRecord()
		{
		}

		public RaceRecord(RaceData.DataType type, int level, TrackInfo track, RiderAppearance rider, GameMode gameMode) : base(type, level, track, rider)
		{
			// The PlatformCode values 0, 1 and 2 follow the order of DeviceTypes: default, iPhone,
			// Android.
			switch (Logger.GetBuildTarget())
			{
			case MagicBuildTarget.iPhone:
				this.PlatformCode = 1;
				break;
			case MagicBuildTarget.Android:
				this.PlatformCode = 2;
				break;
			default:
				this.PlatformCode = 0;
				break;
			}
			this.gameMode = (int)gameMode;
		}

		public List<int> CheckpointTimes()
		{
			return this.checkpointTimes;
		}

		public GameMode Mode()
		{
			return (GameMode)this.gameMode;
		}

		/// <summary>
		/// Returns the zero-based index of the new time, for example 0 for the first checkpoint.
		/// </summary>
		public int AddCheckpointTime(int time)
		{
			this.CheckpointTimes().Add(time);
			return this.CheckpointTimes().Count - 1;
		}

		public int GetBestDistance()
		{
			return this.BestDistance;
		}

		public void SetBestDistance(int dist)
		{
			// Best values only go up, and only when the base DataType2 is above 0; for example, 50
			// followed by 40 keeps 50.
			if (base.DataType2 > 0 && dist > this.BestDistance)
			{
				this.BestDistance = dist;
			}
		}

		public int GetBestSpeed()
		{
			return this.BestSpeed;
		}

		public void SetBestSpeed(int speed)
		{
			if (base.DataType2 > 0 && speed > this.BestSpeed)
			{
				this.BestSpeed = speed;
			}
		}

		public bool HasCheckpoints()
		{
			return this.CheckpointTotal > 0;
		}

		public override string CreateSerializedString()
		{
			string text = base.CreateSerializedString();
			Logger.Verbose(LogCat.PHYSICS, "RaceGameData size=" + (float)text.Length / 1024f + "kB", null);
			return text;
		}

		public override string ToString()
		{
			string text = base.ToString();
			text = text + " CheckPointTimes.Count=" + this.CheckpointTimes().Count;
			return text;
		}

		public static bool TryLoad(string base64, out RaceRecord record)
		{
			record = RaceData.CreateFromString<RaceRecord>(base64);
			// Returns false when CreateFromString returns null.
			return !(record == null);
		}

		public int GetCheckpointTotal()
		{
			return this.CheckpointTotal;
		}

		public int GetLaps()
		{
			return this.Laps;
		}

		/// <summary>
		/// The ProtoMember numbers are the wire tags, so renumbering one breaks reading records
		/// saved earlier.
		/// </summary>
		[ProtoMember(1)]
		private List<int> checkpointTimes = new List<int>();

		[ProtoMember(2)]
		public int PlayerIndex;

		[ProtoMember(3)]
		public KeyEventStream Telemetry = new KeyEventStream();

		[ProtoMember(4)]
		public int Laps;

		[ProtoMember(5)]
		public int Penalties;

		[ProtoMember(6)]
		public int PlatformCode;

		[ProtoMember(7)]
		private int gameMode;

		[ProtoMember(8)]
		protected int BestSpeed;

		[ProtoMember(9)]
		public int CheckpointTotal;

		[ProtoMember(10)]
		protected int BestDistance;

		public enum DeviceTypes
		{
			DEFAULT,
			IPHONE,
			ANDROID
		}
	}
}
