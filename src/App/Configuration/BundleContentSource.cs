using UnityEngine;

namespace App.Configuration {

	/// <summary>
	/// Content of a file in a loaded bundle (a name from ResourceLoader.GetBundleFileNames). With a
	/// bundle name only that bundle is searched, else every loaded bundle.
	/// </summary>
	public class BundleContentSource : ContentSource {

		private readonly string bundleName;

		public BundleContentSource(string path, bool logErrors, string bundleName) : base(path, logErrors) {
			this.bundleName = bundleName;
		}

		public override byte[] ReadBytes() {
			TextAsset asset = Startup.SceneState.TickGuarded<ResourceLoader>().LoadFromBundle(this.bundleName, this.Path) as TextAsset;
			if (asset == null) {
				this.LogError("'" + this.Path + "' not found in the loaded bundles");
				return null;
			}
			return asset.bytes;
		}
	}
}
