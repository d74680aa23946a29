/*
 * Unity component that holds only public fields (a texture, blend color and factor, ambient color
 * and flag) and defines no methods.
 */
using UnityEngine;

public class FeatureMapTexture : MonoBehaviour {
	public Texture2D FeatureMap;
	public Color BlendColor;
	public float BlendFactor = 0.0f;
	public Color Ambient;
	public bool UseAmbient = false;
}
