using System;
using System.Numerics;

namespace Core {

	/// <summary>
	/// The raw RSA public-key operation (block ^ exponent mod modulus) used to check data signed
	/// with the matching private key. With forEncryption false the input is one full modulus-sized
	/// block and the output is the result's big-endian bytes without leading zeros, at most one byte
	/// shorter than the modulus.
	/// </summary>
	public class RsaVerifier {

		private readonly BigInteger exponent;
		private readonly BigInteger modulus;
		private readonly bool forEncryption;
		private readonly int modulusBytes;

		public RsaVerifier(HexNumber exponent, HexNumber modulus, bool forEncryption) {
			this.exponent = exponent.Value;
			this.modulus = modulus.Value;
			this.forEncryption = forEncryption;
			this.modulusBytes = (int)((this.modulus.GetBitLength() + 7) / 8);
		}

		/// <summary>
		/// Size of a signature block, the modulus length in bytes.
		/// </summary>
		public int GetBlockSize() {
			return this.modulusBytes;
		}

		public int GetInputBlockSize() {
			return this.forEncryption ? this.modulusBytes - 1 : this.modulusBytes;
		}

		public int GetOutputBlockSize() {
			return this.forEncryption ? this.modulusBytes : this.modulusBytes - 1;
		}

		/// <summary>
		/// Decrypts one signature block; see ProcessBlock.
		/// </summary>
		public int Decrypt(byte[] input, int inOff, byte[] output, int outOff) {
			return this.ProcessBlock(input, inOff, output, outOff);
		}

		/// <summary>
		/// Applies the public key to the block starting at inOff (the rest of the array, at most one
		/// input block) and writes the result at outOff. Returns the number of bytes written.
		/// </summary>
		public int ProcessBlock(byte[] input, int inOff, byte[] output, int outOff) {
			int length = input.Length - inOff;
			if (length <= 0 || length > this.GetInputBlockSize()) {
				throw new ArgumentException("input block has the wrong size for the RSA key");
			}
			byte[] block = new byte[length];
			Array.Copy(input, inOff, block, 0, length);
			BigInteger message = new BigInteger(block, true, true);
			if (message >= this.modulus) {
				throw new ArgumentException("input block too large for the RSA modulus");
			}
			byte[] result = BigInteger.ModPow(message, this.exponent, this.modulus).ToByteArray(true, true);
			if (this.forEncryption) {
				// Encryption output is padded to the full block size.
				int pad = this.modulusBytes - result.Length;
				Array.Clear(output, outOff, pad);
				Array.Copy(result, 0, output, outOff + pad, result.Length);
				return this.modulusBytes;
			}
			if (result.Length == 1 && result[0] == 0) {
				return 0;
			}
			Array.Copy(result, 0, output, outOff, result.Length);
			return result.Length;
		}
	}
}
