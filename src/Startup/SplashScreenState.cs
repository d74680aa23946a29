/*
 * Draws the startup splash. Each GUI pass loads the splash image and the numbered loading frames
 * once, redoes the layout whenever the render size changes, and draws the splash and an animated
 * frame. Outside web players it also draws a loaded/target byte counter, with a cancel button on
 * mobile only; web players show the progressPercent value instead. While ErrorState is active only
 * the splash image is drawn, and if any image is missing the state stops drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App2;
using UnityEngine;

namespace Startup
{
	public class SplashScreenState : SceneState
	{
		public const string SplashTextureName = "SplashLoading.png";
		private const string CancelDownloadGerman = "Download Abbrechen";
		private const string CancelDownloadEnglish = "Cancel Download";
		private const string DownloadingGerman = "Nachladen von {0}";
		private const string DownloadingEnglish = "Downloading {0}";
		private Rect splashRect;
		private Texture2D splashTexture;
		private Rect cancelButtonRect;
		private Rect progressLabelRect;
		protected Rect loadingFrameRect;
		protected List<Texture2D> loadingFrames;
		private bool layoutChanged;
		private int screenHeight;
		private int screenWidth;
		private GUIStyle labelStyle;
		private bool loadingFailed;
		private float animationTime;
		public Color LabelTextColor = Color.black;
		public int progressPercent = -1;

		public SplashScreenState()
		{
		}

		/// <summary>
		/// Each loading frame shows for half a second; Tick wraps animationTime at FrameDuration
		/// times the frame count.
		/// </summary>
		private static float FrameDuration = 0.5f; // seconds per frame

		/// <summary>
		/// Leaves a black-text label style behind on deactivation, which the next GUI pass keeps
		/// until a layout change rebuilds it with LabelTextColor.
		/// </summary>
		public override void OnDeactivate()
		{
			this.labelStyle = new GUIStyle(App2.AppContext.GetInstance().Skin.FindStyle("Label"))
			{
				alignment = TextAnchor.MiddleCenter,
				normal = {textColor = Color.black}
			};
			base.OnDeactivate();
		}

		public override void ResetSubstate()
		{
			base.ResetSubstate();
			// Runs first so that layoutChanged reflects the current pass; it is reset to false
			// there on each pass.
			this.UpdateScreenSize();

			if (App2.AppContext.GetInstance().Skin == null)
			{
				App2.AppContext.GetInstance().Skin = GUI.skin;
			}

			if (this.loadingFailed)
			{
				return;
			}

			if (this.loadingFrames == null)
			{
				this.splashTexture = LoadSplashTexture(SplashTextureName);
				if (this.splashTexture == null)
				{
					loadingFailed = true;
					Core.Logger.LogWarning($"StateInit: texture 'SplashLoading.png' could not be loaded");
					return;
				}

				this.loadingFrames = new List<Texture2D>();
				Texture2D texture;
				var idx = 0;
				// Frames are probed as Loading0.png, Loading1.png and so on, stopping at the first
				// index that fails to load.
				while ((texture = LoadSplashTexture($"Loading{idx}.png")) != null)
				{
					this.loadingFrames.Add(texture);
					++idx;
				}

				if (this.loadingFrames.Count == 0)
				{
					Core.Logger.LogWarning($"StateInit: no loading textures could be loaded");
					this.loadingFailed = true;
					return;
				}

				// Forces the first layout once the frames exist.
				this.layoutChanged = true;
			}

			if (this.layoutChanged)
			{
				this.LayoutSplash();
				this.splashRect = new Rect(0, 0, screenWidth, screenHeight);
			}

			GUI.DrawTexture(this.splashRect, this.splashTexture, ScaleMode.ScaleAndCrop);

			if (SceneState.GetState<ErrorState>().IsActive())
			{
				return;
			}

			// The index is the whole number of frame durations elapsed: with 4 frames the cycle is
			// 2 s, and an animationTime of 1.3 gives frame 2.
			GUI.DrawTexture(this.loadingFrameRect, this.loadingFrames[(int) (this.animationTime / SplashScreenState.FrameDuration)]);

			if (App2.AppContext.GetInstance().Skin != null)
			{
				if (this.labelStyle == null || layoutChanged)
				{
					this.labelStyle = new GUIStyle(App2.AppContext.GetInstance().Skin.FindStyle("Label"))
					{
						alignment = TextAnchor.MiddleCenter,
						normal = {textColor = LabelTextColor}
					};
					// Sizes scale with screen height against 320 pixels. At 640 pixels the label
					// band is 50 high and starts 100 above the bottom, and the cancel button is
					// 320 by 50, centred on the bottom edge.
					var fontMult = Screen.height / 320f;
					progressLabelRect = new Rect(0, this.screenHeight - 50 * fontMult, screenWidth, 25 * fontMult);
					cancelButtonRect = new Rect(screenWidth / 2f - 80 * fontMult, screenHeight - 25 * fontMult, 160 * fontMult, 25 * fontMult);
				}
			}

			if (this.labelStyle != null)
			{
				if (Core.Logger.GetPlatform() != MagicPlatform.WEBPLAYER)
				{
					int loaded, target, pending, failed;
					GetState<App.Configuration.ResourceLoader>().GetProgress(out loaded, out target, out pending, out failed);
					// Nothing is shown until a target size is known, and the counter disappears
					// once everything is loaded.
					if (target > 0 && target != loaded)
					{
						var s = $"{Core.Logger.FormatSize(loaded)}/{Core.Logger.FormatSize(target)}";
						GUI.Label(this.progressLabelRect, s, this.labelStyle);

						if (Core.Logger.GetPlatform() == MagicPlatform.MOBILE && GUI.Button(this.cancelButtonRect, this.CancelDownloadText()))
						{
							GetState<ClientUpdate.UpdateManager>().EnterSafeMode();
							// should happen as defined by loading strategy; this is just an emergency exit!
							App2.AppContext.AbortLoading();
						}
					}
				}
				else
				{
					if (progressPercent > -1)
					{
						var s = $"{progressPercent}%";
						GUI.Label(this.progressLabelRect, s, this.labelStyle);
					}
				}
			}
		}

		public override void Tick()
		{
			if (this.loadingFrames != null)
			{
				this.animationTime = (this.animationTime + Time.deltaTime) % (FrameDuration * this.loadingFrames.Count);
			}

			base.Tick();
		}

		public static string FormatProgress(int q, int r)
		{
			return Core.Logger.FormatSize(q) + "/" + Core.Logger.FormatSize(r);
		}

		/// <summary>
		/// Outside the editor, the texture comes from Resources with its extension stripped. In the
		/// editor, the selected package template may map Assets/Resources plus the name to another
		/// source for the current build target; the first matching mapping wins, and otherwise the
		/// default path is loaded.
		/// </summary>
		public static Texture2D LoadSplashTexture(string q)
		{
			if (!(Application.isEditor))
			{
				return Resources.Load(SplashScreenState.StripExtension(q)) as Texture2D;
			}

			var bsPackage = Core.Logger.GetBuildSettings().BsSelectedPackage;
			var gsPackageTemplate = App.Configuration.AppConfigLoader.
				GetSection<XmlAppSectionPackages>().GetPackageTemplate(Core.Logger.GetBuildTarget(), bsPackage);

			var defaultResultPath = "Assets/Resources/" + q;
			var preprocessingFileMappings = gsPackageTemplate.Preprocessing;
				if (preprocessingFileMappings != null)
				{
					var resultPath = preprocessingFileMappings.FileMappings
						.Where(j => j.Target.Equals(defaultResultPath) && (j.Platforms == null || Core.PlatformFilter.Matches(j.Platforms, 
						        Core.Logger.GetBuildTarget()))).Select(x => x.Source).FirstOrDefault();
				if (resultPath != null)
				   {
					return AssetLoader.Load(resultPath) as Texture2D;

				}
			}

			return AssetLoader.Load(defaultResultPath) as Texture2D;
		}

		protected virtual void LayoutSplash()
		{
			const float borderSpacing = 20f;

			var texture	= this.loadingFrames[0];
			// Frames are sized to a sixth of the target width but never enlarged, and the border
			// uses the scale from before clamping. Example: a target width of 1200 with 100-pixel
			// frames gives scale 2 and border 40, so the frame is drawn at its own size, 40 pixels
			// in from the bottom-left corner.
			var scale	= GameRoot.TargetWidth() / 6f / texture.width;
			var border	= borderSpacing * scale;
			scale		= Mathf.Min(1f, scale);
			this.loadingFrameRect	= new Rect(border, Screen.height - texture.height * scale - border, texture.width * scale, texture.height * scale);
		}

		public static string StripExtension(string q)
		{
			// Only a dot after the first character counts: SplashLoading.png becomes
			// SplashLoading, a.b.c becomes a.b, and .png stays unchanged.
			var idx = q.LastIndexOf('.');
			return idx > 0 ? q.Remove(idx) : q;
		}

		private void UpdateScreenSize()
		{
			this.layoutChanged = false;

			var requiredScreenWidth = 0;
			var requiredScreenHeight = 0;
			// With native resolution, or when ScreenManager reports zero, the Unity screen size is
			// used instead.
			if (!Core.Logger.UsesNativeResolution())
			{
				requiredScreenWidth = ScreenManager.RenderWidth();
				requiredScreenHeight = ScreenManager.ResetSubstate();
			}

			if (requiredScreenWidth == 0)
			{
				requiredScreenWidth = Screen.width;
			}

			if (requiredScreenHeight == 0)
			{
				requiredScreenHeight = Screen.height;
			}

			if (requiredScreenWidth != this.screenWidth || requiredScreenHeight != this.screenHeight)
			{
				this.layoutChanged = true;
				this.screenWidth = requiredScreenWidth;
				this.screenHeight = requiredScreenHeight;
			}
		}

		private string CancelDownloadText()
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.German:
				{
					return CancelDownloadGerman;
				}
				default:
				{
					return CancelDownloadEnglish;
				}
			}
		}

		private static string DownloadingFormat()
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.German:
				{
					return DownloadingGerman;
				}
				default:
				{
					return DownloadingEnglish;
				}
			}
		}
	}
}
