namespace ProtoBuf
{
	/// <summary>
	/// Unnumbered, so None is 0, AllPublic 1 and AllFields 2; None is the default value.
	/// </summary>
	public enum ImplicitFields {
		/// <summary>
		/// No members are included implicitly; all members must be explicitly marked with their index.
		/// </summary>
		None,
		/// <summary>
		/// Implicitly include all public members when the type requires membership explicitly.
		/// </summary>
		AllPublic,
		/// <summary>
		/// Implicitly include all non-public and public members when the type requires membership explicitly.
		/// </summary>
		AllFields
	}
}
