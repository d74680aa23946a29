namespace Core {

	/// <summary>
	/// Symmetric byte scrambling with a key (the RC4 stream cipher): Encrypt and Decrypt are the
	/// same operation. Each call starts the key stream afresh, so a buffer decrypts with the key
	/// it was encrypted with.
	/// </summary>
	public class ScramblyController {

		private readonly byte[] key;

		public ScramblyController(byte[] key) {
			this.key = (byte[])key.Clone();
		}

		/// <summary>Returns the scrambled bytes of data from offset on.</summary>
		public byte[] Encrypt(byte[] data, int offset) {
			return Apply(data, offset);
		}

		/// <summary>Returns the plain bytes of data from offset on.</summary>
		public byte[] Decrypt(byte[] data, int offset) {
			return Apply(data, offset);
		}

		private byte[] Apply(byte[] data, int offset) {
			byte[] s = new byte[256];
			for (int i = 0; i < 256; i++) {
				s[i] = (byte)i;
			}
			for (int i = 0, j = 0; i < 256; i++) {
				j = (j + s[i] + key[i % key.Length]) & 0xff;
				byte t = s[i];
				s[i] = s[j];
				s[j] = t;
			}
			byte[] result = new byte[data.Length - offset];
			for (int n = 0, i = 0, j = 0; n < result.Length; n++) {
				i = (i + 1) & 0xff;
				j = (j + s[i]) & 0xff;
				byte t = s[i];
				s[i] = s[j];
				s[j] = t;
				result[n] = (byte)(data[offset + n] ^ s[(s[i] + s[j]) & 0xff]);
			}
			return result;
		}
	}
}
