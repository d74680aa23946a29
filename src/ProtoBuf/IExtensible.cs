namespace ProtoBuf
{
	/// <summary>
	/// Indicates that the implementing type has support for protocol-buffer [de]serialization.
	/// </summary>
	public interface IExtensible
	{
		/// <summary>
		/// Retrieves the extension object.
		/// </summary>
		/// <param name="createIfMissing">Create the extension object if it doesn't exist?</param>
		IExtension GetExtensionObject(bool createIfMissing);

	}
}
