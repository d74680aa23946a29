/*
 * Supplies a disk file's whole contents to the config readers, turning any read error into null.
 */
using System;
using System.IO;

namespace App.Configuration {

	/// <summary>
	/// Content of a file on disk.
	/// </summary>
	public class FileContentSource : ContentSource {

		public FileContentSource(string path, bool logErrors) : base(path, logErrors) {
		}

		public override byte[] ReadBytes() {
			try {
				return File.ReadAllBytes(this.Path);
			} catch (Exception e) {
				this.LogError("could not read file '" + this.Path + "': " + e.Message);
				// Deserialize treats null as unreadable content and returns null itself.
				return null;
			}
		}
	}
}
