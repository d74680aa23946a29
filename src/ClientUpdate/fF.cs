namespace ClientUpdate {

	/// <summary>
	/// Unpacks a downloaded live asset archive.
	/// </summary>
	public static class fF {

		public static byte[] A(byte[] data) {
			return Decompressor.Decompress(data);
		}
	}
}
