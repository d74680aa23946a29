/*
 * Fades a rider by the distance between Source and Target. Each frame, Update turns that distance
 * into an opacity and a material mode, and ApplyMaterial pushes both to every MaterialSwitcher on
 * the object. Start must run first, since it fills the switcher array and defaults Source to this
 * object's transform.
 */
using Core;
using App.Hud;
using ClientUpdate;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace App.RaceResults
{
	// switch visibility and opacity of a rider
	[RequireComponent( typeof( MaterialSwitcher ))]
	public class DistanceFader : MonoBehaviour
	{
		// Distance at which the rider is completely opaque
		public float FullOpacityDistance = 10.0f;
		public float FadeStartDistance = 3.0f;

		public Transform Target;
		public Transform Source;
		private MaterialSwitcher[] materialSwitchers;
		private float opacity;

		public float Opacity
		{
			get
			{
				return opacity;
			}
			private set
			{
				opacity = value;
			}
		}

		public void ResetOpacity()
		{
			Opacity = 1;
			ApplyMaterial (MaterialSwitcher.EMaterial.OPAQUE);
		}

		public void Start()
		{
			if (Source == null)
			{
				Source = transform;
			}
			materialSwitchers = gameObject.GetComponents<MaterialSwitcher>();
		}
		
		public void Update()
		{
			if (Target == null)
			{
				return;
			}
			if (materialSwitchers.Length == 0)
			{
				return;
			}
			// Beyond FullOpacityDistance the rider is opaque, and below it the transparent mode is
			// used. Between FadeStartDistance and FullOpacityDistance, opacity rises linearly:
			// with 3 and 10, a distance of 6.5 gives 3.5 / 7 = 0.5. At FadeStartDistance or
			// closer, opacity stays 0.
			float distance = Vector3.Distance(Source.position, Target.position);
			Opacity = 0f;
			MaterialSwitcher.EMaterial preferredMaterial = MaterialSwitcher.EMaterial.TRANSPARENT;
			if (distance > FullOpacityDistance)
			{
				Opacity = 1f;
				preferredMaterial = MaterialSwitcher.EMaterial.OPAQUE;
			}
			else
			{
				if (distance > FadeStartDistance)
				{
					Opacity = (distance - FadeStartDistance) / (FullOpacityDistance - FadeStartDistance);
				}
			}
			ApplyMaterial(preferredMaterial);
		}

		private void ApplyMaterial(MaterialSwitcher.EMaterial preferredMaterial)
		{
			MaterialSwitcher[] array = materialSwitchers;
			for (int i = 0; i < array.Length; i++)
			{
				MaterialSwitcher materialSwitcher = array[i];
				MaterialSwitcher.EMaterial material = preferredMaterial;
				// Low shader levels switch to TRANSPARENT_LEGACY, but only on switchers with more
				// than two materials.
				if (SystemInfo.graphicsShaderLevel < 20 && materialSwitcher.Materials.Length > 2)
				{
					material = MaterialSwitcher.EMaterial.TRANSPARENT_LEGACY;
				}

				bool flag = Logger.I() == MagicPlatform.MOBILE;
				// The second argument is false only when Logger.I() equals MagicPlatform.MOBILE
				// and the opacity is zero.
				materialSwitcher.SetMaterialMode(material, Opacity != 0f || !flag);
				if (material != MaterialSwitcher.EMaterial.OPAQUE)
				{
					// The enum value doubles as the index into Materials, so each switcher needs a
					// material in that slot. Alpha goes to _Color, or to _DiffuseColor when the
					// shader has no _Color.
					int materialIndex = (int)material;
					if (materialSwitcher.Materials[materialIndex].HasProperty("_Color"))
					{
						Color color = materialSwitcher.Materials[materialIndex].color;
						materialSwitcher.Materials[materialIndex].color = new Color(color.r, color.g, color.b, Opacity);
					}
					else
					{
						if (materialSwitcher.Materials[materialIndex].HasProperty("_DiffuseColor"))
						{
							Color color2 = materialSwitcher.Materials[materialIndex].GetColor("_DiffuseColor");
							materialSwitcher.Materials[materialIndex].SetColor("_DiffuseColor", new Color(color2.r, color2.g, color2.b, Opacity));
						}
					}
				}
			}
		}
	}
}
