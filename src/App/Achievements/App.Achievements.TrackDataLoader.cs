/*
 * Reads a track description text asset into a list of segments. Segments are separated by ';', and
 * each has an end distance, a letter code and an optional curvature value, separated by ','. Each
 * segment starts at the previous segment's end or 40 before its own end, whichever is later.
 * FindItemAt returns the first segment that contains a given distance.
 */
using System.Collections.Generic;
using System.Globalization;
using ClientUpdate;
using App.Configuration;
using Core;

namespace App.Achievements
{
	public class TrackDataLoader
	{
		protected List<TrackDataLoader.TrackDataItem> items;

		public TrackDataLoader(string filename)
		{
			this.items = new List<TrackDataLoader.TrackDataItem>();
			UnityEngine.TextAsset textAsset = ResourceLoader.Load(null, filename) as UnityEngine.TextAsset;
			if (textAsset != null)
			{
				string text = textAsset.text;
				string[] array = text.Split(new char[]
				{
					';'
				});
				float num = 0f;
				foreach (string text2 in array)
				{
					string[] array3 = text2.Split(new char[]
					{
						','
					});
					// Other part counts, such as the empty piece after a trailing ';', are logged
					// and skipped; the final log still counts every piece.
					if (array3.Length == 2 || array3.Length == 3)
					{
						TrackDataLoader.TrackDataItem item = new TrackDataLoader.TrackDataItem();
						// float.Parse uses the invariant culture and throws on bad numbers, which
						// aborts the whole load.
						item.EndDistance = float.Parse(array3[0], CultureInfo.InvariantCulture);
						item.Curvature = 0f;
						item.Camber = 0f;
						item.IsJump = 0f;
						array3[1] = array3[1].ToLower().Trim();
						// "r" takes precedence over "l", and "c" applies only when neither is
						// present; for example, "rk" gives 2 × 0.5 = 1.
						if (array3[1].Contains("r"))
						{
							item.Curvature = 2f;
						}
						else if (array3[1].Contains("l"))
						{
							item.Curvature = -2f;
						}
						else if (array3[1].Contains("c"))
						{
							item.Camber = 1f;
						}
						if (array3[1].Contains("k"))
						{
							item.Curvature *= 0.5f;
						}
						if (array3[1].Contains("j"))
						{
							item.IsJump = 1f;
						}
						if (array3.Length == 3)
						{
							// A third field replaces the magnitude and keeps the sign the letter
							// gave, so "l,3" gives -3.
							item.Curvature = float.Parse(array3[2], CultureInfo.InvariantCulture) * MathUtil.Sign(item.Curvature);
						}
						// For example, after a segment ending at 100, a segment ending at 120
						// starts at 100 and one ending at 200 starts at 160.
						if (item.EndDistance - 40f < num)
						{
							item.StartDistance = num;
						}
						else
						{
							item.StartDistance = item.EndDistance - 40f;
						}
						this.items.Add(item);
						num = item.EndDistance;
					}
					else
					{
						Logger.Write("error, part count = " + array3.Length);
					}
				}
				Logger.Write("loaded " + array.Length + " track data items");
			}
			else
			{
				Logger.Write("error, could not load trackdata file");
			}
		}

		public TrackDataLoader.TrackDataItem FindItemAt(float y)
		{
			foreach (TrackDataLoader.TrackDataItem item in this.items)
			{
				// The bounds are strict, so a distance exactly on a segment edge matches nothing
				// and returns null.
				if (item.StartDistance < y && item.EndDistance > y)
				{
					return item;
				}
			}
			return null;
		}

		public class TrackDataItem
		{
			public float StartDistance;

			public float EndDistance;

			public float Curvature;

			public float Camber;

			public float IsJump;

			public static bool ItemsEqual(TrackDataLoader.TrackDataItem first, TrackDataLoader.TrackDataItem second)
			{
				// Returns false when either item is null, including when both are; the floats are
				// compared exactly.
				return !(first == null) && !(second == null) && first.StartDistance == second.StartDistance && first.EndDistance == second.EndDistance && first.Curvature == second.Curvature && first.Camber == second.Camber && first.IsJump == second.IsJump;
			}
		}
	}
}
