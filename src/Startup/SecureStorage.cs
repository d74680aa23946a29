/*
 * Stores strings and ProtoBuf objects under keys, encrypting their bytes with a
 * Core.ScramblyController and Base64-encoding the result. Subclasses supply only the raw string
 * storage through ReadValue and SaveObject. Saving serializes the value or encodes it as UTF-8,
 * encrypts it, converts it to Base64 and passes the text to SaveObject(key, string); loading
 * reverses these steps. Decode failures are logged and returned as null. The constructor chooses
 * the key bytes by platform.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;

namespace Startup {
    public abstract class SecureStorage
    {
        private Core.ScramblyController anotherController = new Core.ScramblyController(Encoding.ASCII.GetBytes(SystemInfo.deviceUniqueIdentifier));

        protected SecureStorage() {
            // On Android the device identifier's bytes form the key; on other platforms a fixed
            // ASCII string replaces the initializer's value.
            if (UnityEngine.Application.platform == RuntimePlatform.Android) {
                anotherController = new Core.ScramblyController(Encoding.ASCII.GetBytes(SystemInfo.deviceUniqueIdentifier)); 
                return;
            }
            var another = Encoding.ASCII.GetBytes("REPLACE_WITH_STORAGE_KEY");
            anotherController = new Core.ScramblyController(another);
        }     
        public abstract void SerializeObject(string key); 
        public abstract string ReadValue(string key); 
        public abstract void SaveObject(string key, string val); 

        /// <summary>
        /// Any exception, whether from Base64 decoding, decryption or ProtoBuf, is logged with the
        /// type name and yields null, so callers must handle null.
        /// </summary>
        public T DeserializeObject<T>(string base64string) where T : class {
			try {
	            byte[] dataSaved = Convert.FromBase64String(base64string);
	            byte[] decryptedData = anotherController.Decrypt(dataSaved, 0);
	            MemoryStream memoryStream = new MemoryStream(decryptedData);
	            
				return ProtoBuf.Serializer.Deserialize<T>(memoryStream);
			} catch (Exception e) {
				Core.Logger.LogException(string.Format("SecureStorage.Deserialize<{0}>: deserialization failed:", typeof(T).Name), e, null);
				if (e.InnerException != null) {
					Core.Logger.Log("InnerException:\n" + e.InnerException.Message, null);
				}
				return null;
			}
        }
        
        public T LoadObject<T>(string key) where T : class {
            var base64 = ReadValue(key);
            if (base64 == null) {
                return null;
            }
            return DeserializeObject<T>(base64);
        }

        public string LoadString(string key)
        {
        	try {
	            string base64 = ReadValue(key);
	            // An empty stored value is treated as missing. Only a FormatException is caught
	            // below; other exceptions reach the caller.
	            if (string.IsNullOrEmpty(base64)) {
	                return null;
	            }
	            byte[] dataSaved = Convert.FromBase64String(base64);
	            byte[] decryptedData = anotherController.Decrypt(dataSaved, 0);
	            
	            return Encoding.UTF8.GetString(decryptedData);
	        } catch (FormatException e) {
				Core.Logger.LogException("LoadString failed", e, null);
				return null;
			}
        }

		/// <summary>
		/// After serializing, this calls the abstract string overload of SaveObject to do the
		/// actual storing.
		/// </summary>
		public void SaveObject<T>(string key, T value) {
			string valueSave = SerializeObject<T>(value);
            SaveObject(key, valueSave);
		}
		
		public void SaveString(string key, string value)
		{
			byte[] aValue = Encoding.UTF8.GetBytes(value);
			byte[] encryptedData = anotherController.Encrypt(aValue, 0);
			SaveObject(key, Convert.ToBase64String(encryptedData));
		}
        
        /// <summary>
        /// Returns Base64 text, which SaveObject stores and DeserializeObject&lt;T&gt; turns back
        /// into an object.
        /// </summary>
        public string SerializeObject<T>(T value) {
            using (MemoryStream memoryStream = new MemoryStream()) {
                ProtoBuf.Serializer.Serialize(memoryStream, value);
                byte[] dataArray = memoryStream.ToArray();
                byte[] encryptedData = anotherController.Encrypt(dataArray, 0);

                return Convert.ToBase64String(encryptedData);
            }
        }
    }
}
