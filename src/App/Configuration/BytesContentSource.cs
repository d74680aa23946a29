namespace App.Configuration {

	/// <summary>
	/// Content already in memory, e.g. from the live asset archive.
	/// </summary>
	public class BytesContentSource : ContentSource {

		private readonly byte[] data;

		public BytesContentSource(string path, byte[] data, bool logErrors) : base(path, logErrors) {
			this.data = data;
		}

		public override byte[] ReadBytes() {
			if (this.data == null) {
				this.LogError("no data for '" + this.Path + "'");
			}
			return this.data;
		}
	}
}
