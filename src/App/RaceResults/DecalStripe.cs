/*
 * Builds a stripe from successive positions. Each Update offsets the position by half the width to
 * either side and passes both points to the base class with U and V texture coordinates, then
 * passes two index triples that join them to the previous pair. AcceptsPoint decides on each call
 * whether the pair becomes a new section or only overwrites the newest pair, which then fades in
 * by its distance from the pair before it. CurrentV grows with the distance travelled, and
 * angleExceeded carries AcceptsPoint's corner result into that V step.
 */
using System;
using System.Linq;
using ClientUpdate;
using App.RaceResults;

namespace App.RaceResults
{
	public class DecalStripe : Core.TrailBase
	{
		private const float SegmentLimit = 50;

		//The stripe width in meters
		private float width;

		//Maximum distance to previous stripe point
		private float maxDistance;

		//Minimum distance to previous stripe point
		private float minDistance;

		public float StartU;

		public float EndU = 0.19f;

		public float CurrentV = 1;
		//Start point of the tail texture on the V axis
		public float FirstV;

		//Angle threshold in degrees
		private float angleThreshold;
		private bool angleExceeded;
		private bool skipStartCap;
		private float fadeDistance;
		private bool accumulateV = true;

		#region Constructor
		public DecalStripe(int maxVertices, int maxIndices, float stripeWidth, float minPointDistance, float maxPointDistance, float maxAngle, float fadeLength, bool noStartCap, bool withNormals = false, bool withColors = false, bool withUVs = false, bool withTangents = false, bool advanceV = true) : base(maxVertices, maxIndices, withNormals, withColors, withUVs, withTangents)
		{
			width = stripeWidth;
			minDistance = minPointDistance;
			maxDistance = maxPointDistance;
			angleThreshold = maxAngle;
			fadeDistance = fadeLength;
			skipStartCap = noStartCap;
			accumulateV = advanceV;
		}
		#endregion

		#region Public methods
		public bool IsFull()
		{
			// The 2 and the 6 match the two points and the two three-index triples that one
			// accepted Update passes on.
			if (YS + 2 > base.A().Length || Ys + 6 > base.a().Length)
			{
				return true;
			}

			return false;
		}

		public void Update(UnityEngine.Vector3 pos, UnityEngine.Vector3 normal, UnityEngine.Quaternion rot)
		{
			normal.Normalize();
			UnityEngine.Matrix4x4 rotmatrix = UnityEngine.Matrix4x4.TRS(UnityEngine.Vector3.zero, rot, UnityEngine.Vector3.one); UnityEngine.Vector3 right = (UnityEngine.Vector3)rotmatrix.GetColumn(0);
			// Takes the rotation's first column, its local x axis, and removes its part along the
			// normal so that right lies flat on the surface. For example, right (1,0,0) with
			// normal (0.6,0.8,0) gives a dot of 0.6 and a right of (0.64,-0.48,0), which is
			// perpendicular to the normal; the other overload then normalizes it.
			float num = UnityEngine.Vector3.Dot(right, normal);
			right += normal * -num;
			Update(pos, right, normal);
		}

		public void Update(UnityEngine.Vector3 pos, UnityEngine.Vector3 right, UnityEngine.Vector3? normal = null, float? UStart = null, float? UEnd = null)
		{
			if (IsFull())
			{
				Core.Logger.B("DecalStripe is full!!", null);
				return;
			}
			// The U range is replaced only when both bounds are given; a single bound is ignored.
			if (UStart.HasValue && UEnd.HasValue)
			{
				StartU = UStart.Value;
				EndU = UEnd.Value;
			}

			UnityEngine.Vector3 normal2 = normal.HasValue ? normal.Value : UnityEngine.Vector3.up;
			right.Normalize();
			right *= width * 0.5f;

			UnityEngine.Vector4 clippingPlane = new UnityEngine.Vector4(right.x, right.y, right.z, 1);

			UnityEngine.Vector2 uvTopLeft = new UnityEngine.Vector2(StartU, CurrentV);
			UnityEngine.Vector2 uvBottomLeft = new UnityEngine.Vector2(EndU, CurrentV);
			UnityEngine.Color32 white = new UnityEngine.Color32(255, 255, 255, 255);
			bool flag = AcceptsPoint(pos - right);
			if (flag)
			{
				if (accumulateV)
				{
					float num = 0;
					if (YS >= 4)
					{
						// V advances by four times the distance from pos to the entry at YS - 4,
						// so 0.5 units adds 2. After a corner it advances by exactly 1 instead,
						// and the very first pair adds nothing.
						num = (pos - base.A()[YS - 4]).magnitude * 4f;
					}
					if (angleExceeded)
					{
						num = 1;
						CurrentV += num;
					}
					else
					{
						CurrentV += num;
					}
				}

				// Until the first section is complete, the pair uses FirstV, so the start cap's
				// texture begins at FirstV rather than at CurrentV.
				if (YS < 4 && !skipStartCap)
				{
					uvTopLeft = new UnityEngine.Vector2(StartU, FirstV);
					uvBottomLeft = new UnityEngine.Vector2(EndU, FirstV);
				}

				A(pos - right, normal2, white, uvTopLeft);
				A(pos + right, normal2, white, uvBottomLeft);

				if (base.b() != null)
				{
					A(YS - 2, clippingPlane);
					A(YS - 1, clippingPlane);
				}
			}

			if (YS < 4)
			{
				return;
			}

			// The triples (num2+1, num2, num3) and (num2+1, num3, num3+1) share the edge from
			// num2+1 to num3 and together cover the quad between the entries at YS - 4 and YS - 2.
			int num2 = YS - 4;
			int num3 = YS - 2;
			if (flag)
			{
				A(num2 + 1, num2, num3);
				A(num2 + 1, num3, num3 + 1);
			}
			else
			{
				// A rejected point is not kept: the newest pair moves to pos and its alpha grows
				// with its distance from the pair before it. With a fadeDistance of 2, a distance
				// of 1 gives alpha 127, reaching 255 at 2 or more.
				if (YS != 4 || skipStartCap)
				{
					UnityEngine.Vector3 vector = pos - base.A()[YS - 4];
					int alpha = (int)(vector.magnitude / fadeDistance * 255f);
					alpha = UnityEngine.Mathf.Min(alpha, 255);
					UnityEngine.Color32 color = new UnityEngine.Color32(255, 255, 255, (byte)alpha);
					A(num3, pos - right, color, uvTopLeft);
					A(num3 + 1, pos + right, color, uvBottomLeft);
				}
				else
				{
					// While only the start cap exists, CurrentV is reset to 1, so V counting
					// starts fresh once the cap is accepted.
					CurrentV = 1.0f;
					UnityEngine.Vector3 vector = pos - base.A()[YS - 4];
					int alpha = (int)(vector.magnitude / fadeDistance * 255f);
					alpha = UnityEngine.Mathf.Min(alpha, 255);
					UnityEngine.Color32 color = new UnityEngine.Color32(255, 255, 255, (byte)alpha);
					A(num3, pos - right, color, uvTopLeft);
					A(num3 + 1, pos + right, color, uvBottomLeft);
				}

				if (normal.HasValue)
				{
					a(num3, normal2);
					a(num3 + 1, normal2);

					if (b() != null)
					{
						A(num3, clippingPlane);
						A(num3 + 1, clippingPlane);
					}
				}
			}
		}
		#endregion

		#region Private methods
		private bool AcceptsPoint(UnityEngine.Vector3 pos)
		{
			angleExceeded = false;

			// first section ever won't check for validity
			if (YS < 4)
			{
				return true;
			}

			UnityEngine.Vector3 vector = pos - base.A()[YS - 4];
			// The first section of a start cap is kept once it reaches fadeDistance; a shorter one
			// still goes through the tests below.
			if (!skipStartCap && YS == 4 && vector.sqrMagnitude >= fadeDistance * fadeDistance)
			{
				return true;
			}

			// check whether new point is too close
			if (vector.sqrMagnitude < minDistance * minDistance)
			{
				return false;
			}

			// check whether new point is too far away
			if (vector.sqrMagnitude > maxDistance * maxDistance)
			{
				return true;
			}

			UnityEngine.Vector3 vector2 = base.A()[YS - 4];
			UnityEngine.Vector3 vector3 = base.A()[YS - 2];

			// check whether new point directions differ
			if (UnityEngine.Vector3.Angle(vector3 - vector2, pos - vector3) > angleThreshold)
			{
				angleExceeded = true;
				return true;
			}

			return false;
		}
		#endregion
	}
}
