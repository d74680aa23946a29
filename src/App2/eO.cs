using System;
using System.IO;

namespace App2 {

	/// <summary>
	/// Reads protobuf data into an object.
	/// </summary>
	public static class eO {

		/// <summary>
		/// Null (logged) when the data can't be read as a T.
		/// </summary>
		public static T A<T>(byte[] data) where T : class {
			try {
				using (MemoryStream stream = new MemoryStream(data)) {
					return ProtoBuf.Serializer.Deserialize<T>(stream);
				}
			} catch (Exception e) {
				Core.Logger.LogException("could not deserialize " + typeof(T).Name, e, null);
				return null;
			}
		}
	}
}
