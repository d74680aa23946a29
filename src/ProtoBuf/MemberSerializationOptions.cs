using System;

namespace ProtoBuf
{
	/// <summary>
	/// Additional settings that control how a member is serialized.
	/// </summary>
	[Flags]
	public enum MemberSerializationOptions
	{
		/// <summary>
		/// No special behviour.
		/// </summary>
		None = 0,
		/// <summary>
		/// Apply a packed layout to repeated data.
		/// For optimized maps, this means that rather than process as repeated key/value pairs, the field is treated as
		/// a single embedded field that is processed as packed data.
		/// </summary>
		Packed = 1,
		/// <summary>
		/// Indicates that this field must be processed.
		/// </summary>
		Required = 2,
		/// <summary>
		/// Share instances of the sub-object, rather than making a copy for each usage.
		/// </summary>
		AsReference = 4,
		/// <summary>
		/// Follow inheritance hierarchies when trying to resolve the runtime type (i.e. for all subclasses
		/// that are marked with ProtoInclude).
		/// </summary>
		DynamicType = 8
	}
}
