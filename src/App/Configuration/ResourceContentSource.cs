using UnityEngine;

namespace App.Configuration {

	/// <summary>
	/// Content of a text or bytes asset under Resources; the path may carry the file extension.
	/// </summary>
	public class ResourceContentSource : ContentSource {

		public ResourceContentSource(string path, bool logErrors) : base(path, logErrors) {
		}

		public override byte[] ReadBytes() {
			TextAsset asset = Resources.Load(ResourceLoader.StripExtension(this.Path)) as TextAsset;
			if (asset == null) {
				this.LogError("resource '" + this.Path + "' not found");
				return null;
			}
			return asset.bytes;
		}
	}
}
