using System.Text;

namespace App.Configuration {

	/// <summary>
	/// Where a config file's content comes from: a file, a resource, a loaded bundle or bytes in
	/// memory. Path names the content (its extension tells XML from protobuf).
	/// </summary>
	public abstract class ContentSource {

		private readonly string path;

		protected readonly bool logErrors;

		protected ContentSource(string path, bool logErrors) {
			this.path = path;
			this.logErrors = logErrors;
		}

		public string Path {
			get { return this.path; }
		}

		/// <summary>
		/// The content, or null when it can't be read (logged when logErrors).
		/// </summary>
		public abstract byte[] ReadBytes();

		/// <summary>
		/// The content as UTF-8 text, or null when it can't be read.
		/// </summary>
		public string ReadText() {
			byte[] bytes = this.ReadBytes();
			if (bytes == null) {
				return null;
			}
			return new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF');
		}

		protected void LogError(string message) {
			if (this.logErrors) {
				Core.Logger.LogError(message);
			}
		}

		public override string ToString() {
			return this.GetType().Name + "('" + this.path + "')";
		}
	}
}
