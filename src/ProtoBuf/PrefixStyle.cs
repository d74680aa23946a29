namespace ProtoBuf
{
	/// <summary>
	/// How should each object in the stream be prefixed?
	/// </summary>
	public enum PrefixStyle
	{
		/// <summary>
		/// Objects are not pre-fixed
		/// </summary>
		None = 0,
		/// <summary>
		/// Objects are pre-fixed with a 128X varint (little-endian) 
		/// </summary>
		Base128,
		/// <summary>
		/// Objects are pre-fixed with a fixed 32-bit length (little-endian) 
		/// </summary>
		Fixed32,
		/// <summary>
		/// Objects are pre-fixed with a fixed 32-bit length (big-endian) 
		/// </summary>
		Fixed32BigEndian,
	}
}
