using System.IO;
using System.IO.Compression;

namespace ClientUpdate {

	/// <summary>
	/// Unpacks the gzip-compressed files the update server hands out (version history, live asset
	/// archive, copy-protection list).
	/// </summary>
	public static class Decompressor {

		public static byte[] Decompress(byte[] data) {
			using (MemoryStream input = new MemoryStream(data))
			using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
			using (MemoryStream output = new MemoryStream()) {
				gzip.CopyTo(output);
				return output.ToArray();
			}
		}
	}
}
