/*
 * Modulates materials and exhaust particles by a feature map. Each frame, Update projects the
 * object's position through the camera named CameraFeatureMap into its FeatureMapTexture bitmap
 * and reads that pixel's alpha. The alpha, smoothed over frames, drives _Intensity, _Specular and
 * _DiffuseColor on the active materials and the first color of the exhaust particle animators.
 * Start finds that camera and records the base specular and particle colors that Update scales.
 */
using System.Collections.Generic;
using UnityEngine;
using App.RaceResults;
using App.Configuration;
using App2;
using ClientUpdate;
using Core;

public class FeatureMapModulator : MonoBehaviour
{
	public FeatureMapTexture FeatureMap;
	public BikerVisualSetup BikerSetupScript;
	public Camera FeatureCam;
	private MaterialSwitcher[] materialSwitchers;
	private Color diffuseColor = Color.white;
	private Color baseParticleColor = Color.white;
	private List< ParticleAnimator> particleAnimators;
	private float baseSpecular;
	
	public float Intensity {
		get { return intensity; }
		private set { intensity = value; }
	}
	private float intensity;

	public void Start()
	{
		Intensity = 1;

		var featureMapCamera = GameObject.Find( "CameraFeatureMap" );
		if(featureMapCamera)
		{
			FeatureCam = featureMapCamera.GetComponent< Camera >();
			FeatureMap = featureMapCamera.GetComponent< FeatureMapTexture >();
		}

		particleAnimators = new List< ParticleAnimator >();
		if(BikerSetupScript != null && BikerSetupScript.ExhaustEmitters.Length > 0)
		{
			foreach(var item in BikerSetupScript.ExhaustEmitters)
			{
				var particleAnimator = item.gameObject.GetComponent< ParticleAnimator >();
				Logger.A( particleAnimator != null );
				if(particleAnimator != null)
				{
					var colorAnimation = particleAnimator.colorAnimation;
					// Each emitter overwrites baseParticleColor, so every animator is scaled from
					// the last emitter's first color.
					baseParticleColor = colorAnimation[ 0 ];
					particleAnimators.Add( particleAnimator );
				}
			}
		}

		materialSwitchers = GetComponents< MaterialSwitcher >();
		if(materialSwitchers != null)
		{
			foreach(var item in materialSwitchers)
			{
				var material = item.GetActiveMaterial();
				if(material.HasProperty("_Specular"))
				{
					// Likewise, the last switcher with _Specular sets baseSpecular for all of
					// them.
					baseSpecular = material.GetFloat("_Specular");
				}
			}
		}
	}

	public void Update()
	{
		if(FeatureCam == null || FeatureMap == null)
		{
			return;
		}
		FeatureCam.aspect = 1;
		var bitmap = FeatureMap.FeatureMap;
		var viewport = FeatureCam.WorldToViewportPoint(transform.position);
		// Viewport x and y between 0 and 1 map onto pixel coordinates; 0.5 on a 256-wide bitmap
		// reads column 128.
		var pixel = bitmap.GetPixel( (int)( viewport.x * bitmap.width ), (int)( viewport.y * bitmap.height ));

		if(materialSwitchers != null)
		{
			foreach(var item in materialSwitchers)
			{
				var material = item.GetActiveMaterial();
				// Intensity moves halfway toward the pixel alpha once per switcher, so with two
				// switchers it moves twice per frame. Starting from 1 with alpha 0, it goes to 0.5
				// and then 0.25.
				Intensity = Intensity * 0.5f + pixel.a * 0.5f;
				if(material.HasProperty("_Intensity"))
				{
					material.SetFloat("_Intensity", Intensity);
				}
				if(material.HasProperty("_Specular"))
				{
					material.SetFloat("_Specular", Intensity * baseSpecular);
				}
				if(material.HasProperty("_DiffuseColor"))
				{
					var color = material.GetColor("_DiffuseColor");
					// The diffuse color becomes a grey of the pixel alpha that keeps the
					// material's own alpha, blended halfway from the previous diffuseColor shared
					// by all switchers.
					color = new Color(pixel.a, pixel.a, pixel.a, color.a);
					diffuseColor = diffuseColor * 0.5f + color * 0.5f;
					material.SetColor("_DiffuseColor", diffuseColor);
				}
			}
		}
		if(BikerSetupScript != null)
		{
			foreach(var item in particleAnimators)
			{
				// Particles get the base color scaled by that grey at half the alpha; the array is
				// assigned back so the animator receives the change.
				var color = new Color(pixel.a, pixel.a, pixel.a, pixel.a * 0.5f);
				var colorAnimation = item.colorAnimation;
				colorAnimation[ 0 ] = baseParticleColor * color;
				item.colorAnimation = colorAnimation;
			}
		}
	}
}
