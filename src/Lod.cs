using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Distance-based level of detail for one object: LodRoot holds one root transform per level
/// (0 = most detail). Only the renderers under the chosen level's root are enabled. The level
/// follows the distance from the camera (CameraTransform, or the main camera when it is unset)
/// to the centre of the first level's renderers: level 0 within HighRadius, 1 within LowRadius,
/// 2 beyond (limited to the levels there are). Enabled switches all Lod updates on or off.
/// </summary>
public class Lod : MonoBehaviour
{
	public static bool Enabled = true;

	public static Transform CameraTransform;

	public List<Transform> LodRoot = new List<Transform>();

	public float HighRadius = 300.0f;

	public float LowRadius = 800.0f;

	private int currentLevel = -1;

	private Vector3 center;

	private bool hasCenter;

	/// <summary>Adds the root of the next level.</summary>
	public void A(Transform root)
	{
		LodRoot.Add(root);
		hasCenter = false;
		currentLevel = -1;
	}

	public void Update()
	{
		if (!Enabled || LodRoot.Count == 0)
		{
			return;
		}
		int level = ChooseLevel();
		if (level != currentLevel)
		{
			ShowLevel(level);
		}
	}

	/// <summary>Applies the level for the current camera distance right away.</summary>
	public void UpdateLod()
	{
		if (!enabled || !Enabled || LodRoot.Count == 0)
		{
			return;
		}
		ShowLevel(ChooseLevel());
	}

	/// <summary>Measures the centre again and applies the level right away.</summary>
	public void Refresh()
	{
		hasCenter = false;
		UpdateLod();
	}

	private int ChooseLevel()
	{
		if (CameraTransform == null)
		{
			Camera main = Camera.main;
			if (main == null)
			{
				return 0;
			}
			CameraTransform = main.transform;
		}
		if (!hasCenter)
		{
			center = MeasureCenter();
			hasCenter = true;
		}
		float distance = (CameraTransform.position - center).sqrMagnitude;
		int level = 0;
		if (distance > HighRadius * HighRadius)
		{
			level = distance > LowRadius * LowRadius ? 2 : 1;
		}
		return Mathf.Min(level, LodRoot.Count - 1);
	}

	private Vector3 MeasureCenter()
	{
		Renderer[] renderers = LodRoot[0] != null ? LodRoot[0].GetComponentsInChildren<Renderer>() : new Renderer[0];
		if (renderers.Length == 0)
		{
			return transform.position;
		}
		Vector3 sum = Vector3.zero;
		foreach (Renderer r in renderers)
		{
			sum += r.bounds.center;
		}
		return sum / renderers.Length;
	}

	private void ShowLevel(int level)
	{
		currentLevel = level;
		for (int i = 0; i < LodRoot.Count; i++)
		{
			if (LodRoot[i] == null)
			{
				continue;
			}
			foreach (Renderer r in LodRoot[i].GetComponentsInChildren<Renderer>())
			{
				r.enabled = i == level;
			}
		}
	}
}
