using System.Security.Cryptography;

namespace Core {

	/// <summary>
	/// The digest that signed data is checked against (SHA-256).
	/// </summary>
	public class SignatureHasher {

		public SignatureHasher() {
		}

		public byte[] ComputeHash(byte[] data) {
			using (SHA256 sha = SHA256.Create()) {
				return sha.ComputeHash(data);
			}
		}
	}
}
