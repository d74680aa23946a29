using System.IO;

namespace ProtoBuf
{
	/// <summary>
	/// Provides support for storing additional fields found during deserialization, to preserve
	/// proper round-tripping without loss of information.
	/// </summary>
	public interface IExtension
	{

		/// <summary>
		/// Requests a stream into which any unexpected data can be persisted.
		/// </summary>
		/// <returns>A stream that can be used to write to the extension.</returns>
		Stream BeginAppend();
			
		/// <summary>
		/// Indicates that all pending extension data has been persisted; this may allow
		/// some buffers to be flushed or commited.
		/// </summary>
		/// <param name="stream">The stream originally obtained by BeginAppend.</param>
		/// <param name="commit">False if the changes should be discarded.</param>
		void EndAppend(Stream stream, bool commit);
			
		/// <summary>
		/// Requests a new stream with which to read any extension data.
		/// </summary>
		/// <returns>A stream that can be used to read the extension.</returns>
		Stream BeginQuery();
			
		/// <summary>
		/// Indicates that all pending extension has been queried; if the stream
		/// is still valid it may be recycled.
		/// </summary>
		/// <param name="stream">The stream originally obtained by BeginQuery.</param>
		void EndQuery(Stream stream);
			
		/// <summary>
		/// Retrieves the length of the buffer.
		/// </summary>
		int GetLength();
	}
}
