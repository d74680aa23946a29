using System;
using System.Linq;
using System.Net.NetworkInformation;
using UnityEngine;

namespace App2 {

	/// <summary>
	/// Access to the project's assets by their "Assets/..." path (outside play mode, or where the
	/// game chooses not to go through bundles), and a few device services.
	/// </summary>
	public static class AssetLoader {

		/// <summary>
		/// The device's clock, as the game's server time source: read once at the start, then
		/// advanced by the engine's real time, as a clock synchronized once is.
		/// </summary>
		public class Clock {

			private static DateTime started;

			public DateTime GetTime() {
				if (started == DateTime.MinValue) {
					started = DateTime.Now.AddSeconds(-Time.realtimeSinceStartup);
				}
				return started.AddSeconds(Time.realtimeSinceStartup);
			}
		}

		public static readonly Clock ServerClock = new Clock();

		/// <summary>
		/// True while the game runs; false for editor tools.
		/// </summary>
		public static bool a() {
			return Application.isPlaying;
		}

		/// <summary>
		/// True when assets come through the ResourceLoader rather than by their project path.
		/// </summary>
		public static bool UseResourceLoading() {
			return !Application.isEditor;
		}

		/// <summary>
		/// The asset at a project path such as "Assets/Gui/Textures/Logo.png", or null.
		/// </summary>
		public static UnityEngine.Object A(string assetPath) {
			return App.Configuration.ResourceLoader.LoadProjectAsset(assetPath);
		}

		public static UnityEngine.Object Load(string assetPath) {
			return A(assetPath);
		}

		/// <summary>
		/// The hardware addresses of the device's network interfaces (hex), or null when there are
		/// none.
		/// </summary>
		public static string[] b() {
			string[] addresses = NetworkInterface.GetAllNetworkInterfaces()
				.Where(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback)
				.Select(x => x.GetPhysicalAddress().ToString())
				.Where(x => !string.IsNullOrEmpty(x))
				.ToArray();
			return addresses.Length == 0 ? null : addresses;
		}

		/// <summary>
		/// Vibrates the device.
		/// </summary>
		public static void c() {
			Handheld.Vibrate();
		}
	}
}
