using System.Security.Cryptography;

namespace App.Configuration {

	/// <summary>
	/// A SHA-256 digest built up from several pieces of content.
	/// </summary>
	public class ContentHash {

		private readonly IncrementalHash hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);

		public ContentHash() {
		}

		public void Update(byte[] data) {
			this.hash.AppendData(data);
		}

		/// <summary>
		/// The digest of everything added so far; the hash starts again empty afterwards.
		/// </summary>
		public byte[] Digest() {
			return this.hash.GetHashAndReset();
		}
	}
}
