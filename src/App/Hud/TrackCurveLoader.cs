/*
 * Loads the track's reference curve by wrapping the scene's spline controller in a SplineFollower.
 * In the editor it also writes that follower to a protobuf file next to the track's physics data.
 */
using System.IO;
using Startup;
using UnityEngine;
using Logger = Core.Logger;

namespace App.Hud
{
	public class TrackCurveLoader
	{
		private const string CurveFile = "PhysicTrackCurve.bytes";

		public SplineFollower Curve;

		private string trackName;

		public TrackCurveLoader(string trackName)
		{
			this.trackName = trackName;
		}

		/// <summary>
		/// The curve is always built from the scene, and outside the editor an error is logged
		/// first. The result reports only whether that build succeeded.
		/// </summary>
		public bool LoadCurve()
		{
			if (!Application.isEditor)
			{
				Logger.Error("track curve deserialization failed!", null);
			}
			bool loaded = BuildFromScene();
			if (Application.isEditor)
			{
				SaveCurve();
			}
			return loaded;
		}

		private bool BuildFromScene()
		{
			GameObject root = RaceWorld.FindRootObject("TrackCurve", 0);
			if (root == null)
			{
				return false;
			}
			DSplineController controller = root.GetComponent<DSplineController>();
			if (controller == null)
			{
				Logger.Error("could not find spline controller on track curve " + root.name, null);
				return false;
			}
			// Start is called by hand so the controller is set up before the follower reads it,
			// since the root object is destroyed right after.
			controller.Start();
			Curve = new SplineFollower(controller, 1f, false, true);
			UnityEngine.Object.Destroy(root);
			return true;
		}

		/// <summary>
		/// FileMode.Create truncates the file even when Curve is null, which leaves it empty. The
		/// Assets/Physic/&lt;trackName&gt; folder has to exist already.
		/// </summary>
		private void SaveCurve()
		{
			Logger.Info(LogCat.PHYSICS, "serializing track curve ...");
			using (FileStream stream = new FileStream("Assets/Physic/" + trackName + "/" + CurveFile, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				if (Curve != null)
				{
					try
					{
						ProtoBuf.Serializer.Serialize(stream, Curve);
						Logger.Info(LogCat.PHYSICS, "serialized track curve");
					}
					catch (System.Exception ex)
					{
						Logger.Error(ex.Message, null);
					}
				}
				stream.Close();
			}
		}
	}
}
