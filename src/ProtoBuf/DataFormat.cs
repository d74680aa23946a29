namespace ProtoBuf
{
	/// <summary>
	/// Data-format to be used when encoding/decoding data.
	/// </summary>
	public enum DataFormat
	{
		/// <summary>
		/// Uses the default encoding for the data-type.
		/// </summary>
		Default = 0,
		/// <summary>
		/// When applied to signed-integer value fields (sint32 / sint64), indicates that
		/// zigzag variant encoding will be used.
		/// </summary>
		ZigZag,
		/// <summary>
		/// When applied to signed-integer value fields (sint32 / sint64), indicates that
		/// two's-complement variant encoding will be used.
		/// </summary>
		TwosComplement,
		/// <summary>
		/// When applied to unsigned-integer value fields (fixed32 / fixed64), indicates that
		/// the 4/8 byte unsigned integer should be treated literally (i.e. not using varint
		/// encoding).
		/// </summary>
		FixedSize,
		/// <summary>
		/// Indicates that the data should be treated as groups.
		/// </summary>
		Group
	}
}
