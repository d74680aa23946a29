/*
 * Looks up a texture by world position over the area of the object's mesh. CalculateBounds takes
 * the world-space x and z extents of the mesh vertices, and GetFeature maps a point inside them to
 * a texel, optionally flipped and bilinearly filtered. Awake calculates the bounds only when there
 * is no TextureSwitchAndLoad. With one, CalculateBounds must be called once its Texture is ready,
 * because it copies that texture into Bitmap.
 */
using App.RaceResults;
using App.Configuration;
using ClientUpdate;
using Core;
using System.Runtime.CompilerServices;
using UnityEngine;

public class FeatureMap : MonoBehaviour
{
	public Texture2D Bitmap;

	public bool FlipHorizontal = true;

	public bool FlipVertical = true;

	public string Name = "FeatureMap";

	public TextureSwitcher TextureSwitchAndLoad;

	protected Color InvalidColor = new Color(-1f, -1f, -1f);

	protected int TexelHeight;

	protected Vector2 TexelsPerUnit;

	protected int TexelWidth;

	protected Vector2 MaxBounds;

	protected Vector2 MinBounds;

	protected Vector2 InitialMin;

	protected int LayerIndex;

	protected float HeightExtent;

	protected Vector2 UnitsPerTexel;

	protected float WidthExtent;

	public void Awake()
	{
		if (TextureSwitchAndLoad == null)
		{
			CalculateBounds();
		}
	}

	public bool GetFeature(Vector3D worldPos, out Color outputColor, bool useBilinear = false)
	{
		return GetFeature(new Vector2(worldPos.agl, worldPos.agm), out outputColor, useBilinear);
	}

	public bool GetFeature(Vector2 coordsWorldSpace, out Color outputColor, bool useBilinear = false)
	{
		if (Bitmap == null)
		{
			outputColor = Color.black;
			return false;
		}
		outputColor = default(Color);
		// The range is half-open, from MinBounds up to but not including MaxBounds, and the y of
		// these bounds is world z.
		if (coordsWorldSpace.x < MinBounds.x || coordsWorldSpace.x >= MaxBounds.x || coordsWorldSpace.y < MinBounds.y || coordsWorldSpace.y >= MaxBounds.y)
		{
			return false;
		}
		// For example, a MinBounds.x of 0, a WidthExtent of 100 and 256 texels put x = 50 at texel
		// coordinate 128.
		float num = (coordsWorldSpace.x - MinBounds.x) / WidthExtent * TexelWidth;
		float num2 = (coordsWorldSpace.y - MinBounds.y) / HeightExtent * TexelHeight;
		if (FlipHorizontal)
		{
			num = MathUtil.A(num - (Bitmap.width - 1));
		}
		if (FlipVertical)
		{
			num2 = MathUtil.A(num2 - (Bitmap.height - 1));
		}
		int num3 = (int)num;
		int num4 = (int)num2;
		// A flip can move the coordinate outside the texture, which is logged and reported as no
		// feature.
		if (num3 < 0 || num3 >= TexelWidth || num4 < 0 || num4 >= TexelHeight)
		{
			Logger.a("FeatureMap::GetFeature() bad coords", null);
			return false;
		}
		// The fractional parts are the bilinear weights toward the next column and the next row.
		float num5 = num - (float)num3;
		float num6 = num2 - (float)num4;
		if (useBilinear)
		{
			Color[,] array = new Color[2, 2];
			array[0, 0] = Bitmap.GetPixel(num3, num4);
			// At the last column or row, missing neighbours reuse samples already read, so the
			// filter clamps at the edge.
			if (num3 < TexelWidth - 1)
			{
				array[1, 0] = Bitmap.GetPixel(num3 + 1, num4);
			}
			else
			{
				array[1, 0] = array[0, 0];
			}
			if (num3 < TexelWidth - 1 && num4 < TexelHeight - 1)
			{
				array[1, 1] = Bitmap.GetPixel(num3 + 1, num4 + 1);
			}
			else
			{
				array[1, 1] = array[1, 0];
			}
			if (num4 < TexelHeight - 1)
			{
				array[0, 1] = Bitmap.GetPixel(num3, num4 + 1);
			}
			else
			{
				array[0, 1] = array[0, 0];
			}
			for (int i = 0; i < 4; i++)
			{
				// Color's indexer gives r, g, b and a for 0 to 3; a horizontal weight of 0.25
				// between 0 and 1 gives 0.25 before the vertical blend.
				float num7 = (1f - num5) * array[0, 0][i] + num5 * array[1, 0][i];
				float num8 = (1f - num5) * array[0, 1][i] + num5 * array[1, 1][i];
				outputColor[i] = (1f - num6) * num7 + num6 * num8;
			}
		}
		else
		{
			outputColor = Bitmap.GetPixel(num3, num4);
		}
		return true;
	}

	public void CalculateBounds()
	{
		GameObject gameObject = base.gameObject;
		if (TextureSwitchAndLoad != null)
		{
			Bitmap = TextureSwitchAndLoad.Texture;
		}
		// If Bitmap or the MeshFilter is missing, the bounds keep their earlier values; left at
		// zero, they make every point fail GetFeature's range check.
		if (Bitmap == null)
		{
			Logger.A("FeatureMap: Bitmap is missing");
			return;
		}
		TexelWidth = Bitmap.width;
		TexelHeight = Bitmap.height;
		MeshFilter component = gameObject.GetComponent<MeshFilter>();
		if (component == null)
		{
			Logger.A("FeatureMap: mapObject doesn't contain a MeshFilter");
			return;
		}
		// The first vertex seeds both the minimum and the maximum, so the loop starts at 1.
		Vector3 vector = gameObject.transform.TransformPoint(component.sharedMesh.vertices[0]);
		InitialMin.x = (MaxBounds.x = vector.x);
		InitialMin.y = (MaxBounds.y = vector.z);
		for (int i = 1; i < component.sharedMesh.vertices.Length; i++)
		{
			vector = gameObject.transform.TransformPoint(component.sharedMesh.vertices[i]);
			if (vector.x > MaxBounds.x)
			{
				MaxBounds.x = vector.x;
			}
			if (vector.x < InitialMin.x)
			{
				InitialMin.x = vector.x;
			}
			if (vector.z > MaxBounds.y)
			{
				MaxBounds.y = vector.z;
			}
			if (vector.z < InitialMin.y)
			{
				InitialMin.y = vector.z;
			}
		}
		MinBounds = InitialMin;
		// A 100-unit extent over 256 texels gives 0.390625 units per texel and 2.56 texels per
		// unit.
		UnitsPerTexel.x = (MaxBounds.x - InitialMin.x) / Bitmap.width;
		UnitsPerTexel.y = (MaxBounds.y - InitialMin.y) / Bitmap.height;
		TexelsPerUnit.x = 1f / UnitsPerTexel.x;
		TexelsPerUnit.y = 1f / UnitsPerTexel.y;
		WidthExtent = MaxBounds.x - InitialMin.x;
		HeightExtent = MaxBounds.y - InitialMin.y;
	}
}
