using System;
using System.Numerics;

namespace Core {

	/// <summary>
	/// A non-negative big integer written as text in a given radix (10 or 16), used for RSA keys.
	/// </summary>
	public class HexNumber {

		private readonly BigInteger value;

		public HexNumber(string digits, int radix) {
			if (radix != 10 && radix != 16) {
				throw new ArgumentException("radix must be 10 or 16", "radix");
			}
			BigInteger result = BigInteger.Zero;
			foreach (char c in digits) {
				int digit = Convert.ToInt32(c.ToString(), 16);
				if (digit >= radix) {
					throw new FormatException("invalid digit '" + c + "' for radix " + radix);
				}
				result = result * radix + digit;
			}
			this.value = result;
		}

		public BigInteger Value {
			get { return this.value; }
		}
	}
}
