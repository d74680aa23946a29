/*
 * Holds a read-only RSA public key string and a read-only Initialized flag as static fields.
 */
namespace App.Configuration {
	public class PublicKeys {

		public static readonly bool Initialized;

		public static readonly string RsaPublicKey = "YOUR_RSA_PUBLIC_KEY";
	}
}
