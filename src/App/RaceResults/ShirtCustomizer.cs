/*
 * Customizes a shirt through the one MaterialSwitcher on the object that holds more than three
 * materials. Setting PrimaryColor or SecondaryColor writes _Color or _SecColor to every material
 * that has that property, and setting TextureIndex picks _MainTex from Textures and a _ShirtTex
 * from the dress configuration. Awake must run before the setters, since it chooses the switcher
 * and reads the default shirt id and the dress-to-texture map. Without a chosen switcher, the
 * setters store their values but change no material. MergeTextures bakes the current blend into
 * one new texture on the CPU.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using App.RaceResults;
using App.Configuration;
using App2;
using ClientUpdate;
using Core;
using Startup;
using Ads;

namespace App.RaceResults
{
	[RequireComponent (typeof(MaterialSwitcher))]
	public class ShirtCustomizer : MonoBehaviour
	{
		private Color primaryColor;
		private Color secondaryColor;
		private int textureIndex;
		private Texture2D defaultShirtTexture;
		private Dictionary<int, string> shirtTextureIds = new Dictionary<int, string> ();
		private string defaultShirtTextureId;
		private MaterialSwitcher materialSwitcher;
		public List<Texture2D> Textures;

		public Color PrimaryColor
		{
			get
			{
				return primaryColor;
			}
			set
			{
				primaryColor = value;
				SetColorProperty("_Color", PrimaryColor);
			}
		}

		public Color SecondaryColor
		{
			get
			{
				return secondaryColor;
			}
			set
			{
				secondaryColor = value;
				SetColorProperty("_SecColor", SecondaryColor);
			}
		}

		public int TextureIndex
		{
			get
			{
				return textureIndex;
			}
			set
			{
				textureIndex = value;
				// An out-of-range index is only logged, and the shirt texture below is still
				// chosen.
				if (TextureIndex >= 0 && TextureIndex < Textures.Count)
					SetTextureProperty ("_MainTex", Textures [TextureIndex]); else
					Logger.a ("There is no ColorblendTexture with index " + TextureIndex, gameObject);

				if (string.IsNullOrEmpty (defaultShirtTextureId))
				{
					return;
				}
				// The default shirt texture is loaded once and cached; if loading fails, the
				// setter returns and the load is tried again on the next set.
				if (defaultShirtTexture == null)
				{
					defaultShirtTexture = (ResourceLoader.A (null, defaultShirtTextureId) as Texture2D);
					if (defaultShirtTexture == null)
					{
						return;
					}
				}
				if (defaultShirtTexture != null)
				{
					Texture2D texture2D = defaultShirtTexture;
					string text = texture2D.name;
					// A dress with its own texture id loads that texture, while any other index
					// keeps the default shirt texture. text serves only to name a missing texture
					// in the log.
					if (shirtTextureIds.ContainsKey(textureIndex))
					{
						text = shirtTextureIds[textureIndex];
						texture2D = (ResourceLoader.A(null, text) as Texture2D);
					}
					if (texture2D != null)
					{
						SetTextureProperty("_ShirtTex", texture2D);
					}
					else
					{
						Logger.a("Texture not found: " + text, null);
					}
				}
			}
		}

		public void SetMainTexture(Texture2D texture)
		{
			// Only the first three materials get the texture, so index 3 keeps the _MainTex that
			// MergeTextures reads.
			for (int i = 0; i < 3; i++)
			{
				materialSwitcher.Materials[i].SetTexture("_MainTex", texture);
			}
		}
		
		public void Awake()
		{
			var multipleMaterialComponents = gameObject.GetComponents<MaterialSwitcher>();
			List<MaterialSwitcher> list = new List<MaterialSwitcher>();
			if (multipleMaterialComponents != null)
			{
				IEnumerable<MaterialSwitcher> switchers = multipleMaterialComponents;

				Func<MaterialSwitcher, bool> filter;

				filter = new Func<MaterialSwitcher, bool>(IsCustomizerMaterial);
				List<MaterialSwitcher> target = list;

				target.AddRange(switchers.Where<MaterialSwitcher>(filter));
			}
			// With two or more matching switchers, none is chosen, so the setters change nothing
			// and MergeTextures returns null.
			if (list.Count > 1)
			{
				Logger.a("There is more than one MaterialSwitcher with a Customizer Material on this object!", gameObject);
			}
			else
			{
				if (list.Count == 1)
				{
					materialSwitcher = list[0];
				}
			}

			var globalConfiguration = (XmlGameEdition)SceneState.aM<AppSettings>().edition;

			if (globalConfiguration != null && globalConfiguration.DressConfiguration != null)
			{
				defaultShirtTextureId = globalConfiguration.DressConfiguration.DefaultShirtTextureId;
				// An empty default id leaves shirtTextureIds empty, and the TextureIndex setter
				// then skips the shirt texture. A repeated DressId makes Dictionary.Add throw.
				if (string.IsNullOrEmpty(defaultShirtTextureId))
				{
					return;
				}
				foreach (XmlGameShirt current in globalConfiguration.DressConfiguration.Shirts)
				{
					shirtTextureIds.Add(current.DressId, current.TextureId);
				}
			}
		}

		public Texture2D MergeTextures()
		{
			if (materialSwitcher == null)
			{
				return null;
			}
			Material material = materialSwitcher.Materials[3];
			Texture2D texture2D = material.GetTexture("_MainTex") as Texture2D;
			Texture2D texture2D2 = material.GetTexture("_ColorDetailTex") as Texture2D;
			Texture2D texture2D3 = material.GetTexture("_ShirtTex") as Texture2D;
			if (texture2D == null || texture2D2 == null || texture2D3 == null)
			{
				Logger.a("Cannot Merge() textures, at least one is missing", gameObject);
				return null;
			}
			int width = texture2D.width;
			int num = texture2D.height;
			bool flag = width == texture2D2.width && width == texture2D3.width && num == texture2D2.height && num == texture2D3.height;
			Logger.A(flag, GetType().Name + ": Textures do not have the same size.");
			Color[] pixels = texture2D.GetPixels();
			Color[] pixels2 = texture2D2.GetPixels();
			Color[] pixels3 = texture2D3.GetPixels();
			Color[] array = new Color[pixels.Length];
			// For each pixel, the main texture's channels weight PrimaryColor against
			// SecondaryColor, then the detail and shirt textures are laid over by their own alpha,
			// and alpha is taken from the main texture. For red: main 0.25, Primary 1 and
			// Secondary 0 give 0.25; a detail red of 1 at alpha 0.5 gives 0.625; a shirt alpha of
			// 0 leaves 0.625.
			for (int i = 0; i < pixels.Length; i++)
			{
				array[i].r = pixels[i].r * PrimaryColor.r + (1f - pixels[i].r) * SecondaryColor.r;
				array[i].g = pixels[i].g * PrimaryColor.g + (1f - pixels[i].g) * SecondaryColor.g;
				array[i].b = pixels[i].b * PrimaryColor.b + (1f - pixels[i].b) * SecondaryColor.b;
				array[i].r = pixels2[i].r * pixels2[i].a + (array[i].r * (1f - pixels2[i].a));
				array[i].g = pixels2[i].g * pixels2[i].a + (array[i].g * (1f - pixels2[i].a));
				array[i].b = pixels2[i].b * pixels2[i].a + (array[i].b * (1f - pixels2[i].a));
				array[i].r = pixels3[i].r * pixels3[i].a + (array[i].r * (1f - pixels3[i].a));
				array[i].g = pixels3[i].g * pixels3[i].a + (array[i].g * (1f - pixels3[i].a));
				array[i].b = pixels3[i].b * pixels3[i].a + (array[i].b * (1f - pixels3[i].a));
				array[i].a = pixels[i].a;
			}
			Texture2D texture2D4 = new Texture2D(width, num, TextureFormat.RGBA32, true);
			texture2D4.SetPixels(array);
			// Apply(true, true) rebuilds the mipmaps and makes the new texture no longer readable;
			// the texture then becomes _MainTex on the first three materials.
			texture2D4.Apply(true, true);
			SetMainTexture(texture2D4);
			return texture2D4;
		}
		
		private void SetColorProperty(string name, Color color)
		{
			if (materialSwitcher != null)
			{
				Material[] materials = materialSwitcher.Materials;
				for (int i = 0; i < materials.Length; i++)
				{
					Material material = materials[i];
					if (material.HasProperty(name))
					{
						material.SetColor(name, color);
					}
				}
			}
		}
		
		private void SetTextureProperty(string name, Texture texture)
		{
			if (materialSwitcher != null)
			{
				Material[] materials = materialSwitcher.Materials;
				for (int i = 0; i < materials.Length; i++)
				{
					Material material = materials[i];
					if (material.HasProperty(name))
					{
						material.SetTexture(name, texture);
					}
				}
			}
		}

		/// <summary>
		/// More than three materials marks a switcher as the customizer's, which also guarantees
		/// that the index 3 read by MergeTextures exists.
		/// </summary>
		private static bool IsCustomizerMaterial(MaterialSwitcher material)
		{
			return material.Materials != null && material.Materials.Length > 3;
		}
	}
}
