namespace ClientUpdate {

	/// <summary>
	/// Unpacks a compressed update file (".txt.bin").
	/// </summary>
	public static class BundleCompression {

		public static byte[] A(byte[] data) {
			return Decompressor.Decompress(data);
		}
	}
}
