/*
 * Holds one surface entry of the feature map: skid flags and indices, slipperiness, slowdown,
 * sound and physics material. CarPhysics reads Slowdown by map index to add grounded drag.
 */
using UnityEngine.Serialization;
using UnityEngine;

/// <summary>
/// datastructure for featuremap materials.
/// </summary>
[System.Serializable]
public class FeatureMaterial {
	public bool SkidmarkBreaking = false;
	public bool SkidmarkRunning = false;
	public float Slippery;
	public float Slowdown;
	public AudioClip Sound;
	public string Name;
	public int SkidMarkDriveIndex;
	public int SkidMarkBrakeIndex;
	public PhysicMaterial PhysicsMaterial;

	/// <summary>
	/// The parameter names match the fields, so each assignment needs this. to reach the field.
	/// </summary>
	public FeatureMaterial(string Name, bool SkidmarkBreaking, bool SkidmarkRunning, float Slippery, float Slowdown, AudioClip Sound, int SkidMarkDriveIndex, int SkidMarkBrakeIndex, PhysicMaterial PhysicsMaterial) {
		this.Name = Name;
		this.SkidmarkBreaking = SkidmarkBreaking;
		this.SkidmarkRunning = SkidmarkRunning;
		this.Slippery = Slippery;
		this.Slowdown = Slowdown;
		this.Sound = Sound;
		this.SkidMarkDriveIndex = SkidMarkDriveIndex;
		this.SkidMarkBrakeIndex = SkidMarkBrakeIndex;
		this.PhysicsMaterial = PhysicsMaterial;
	}

}
