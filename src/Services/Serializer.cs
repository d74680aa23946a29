using System;
using System.IO;

namespace Services
{
    /// <summary>
    /// Protobuf form of a saved object: bytes out, and back from their Base64 text.
    /// </summary>
    public static class Serializer
    {
        public static byte[] Serialize(object value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(stream, value);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Null when the text is empty or not a saved T.
        /// </summary>
        public static T Deserialize<T>(string base64) where T : class
        {
            if (string.IsNullOrEmpty(base64))
            {
                return null;
            }
            try
            {
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(base64)))
                {
                    return ProtoBuf.Serializer.Deserialize<T>(stream);
                }
            }
            catch (Exception ex)
            {
                Core.Logger.LogException("could not read a saved " + typeof(T).Name, ex, null);
                return null;
            }
        }
    }
}
