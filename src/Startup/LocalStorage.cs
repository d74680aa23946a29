/*
 * Implements SecureStorage's raw string storage. Except on the web player, each key's encoded
 * string is kept as an ASCII file under Core.Logger.GetStoragePath(). Outside the editor, the
 * string is also mirrored into PlayerPrefs. ReadValue reads the file first and falls back to
 * PlayerPrefs, while the base class encrypts and encodes around these calls.
 */
using System.IO;
using System.Text;

namespace Startup {
    public class LocalStorage : SecureStorage
    {
        public LocalStorage() {}

        public override void SerializeObject(string key) {
            if (Core.Logger.GetApplicationPlatform() != ApplicationPlatform.WEBPLAYER) {
                // Overwrites the key's file with zero bytes instead of deleting it.
                Core.Logger.WriteAllBytes(DeserializeObject(key), new ASCIIEncoding().GetBytes(string.Empty));
            }
        }

        public override string ReadValue(string key) {
            if (Core.Logger.GetApplicationPlatform() != ApplicationPlatform.WEBPLAYER) {
                FileInfo file = new FileInfo(DeserializeObject(key));
                byte[] data = Core.Logger.ReadAllBytes(file);
                if (data != null) {
                    return new ASCIIEncoding().GetString(data);
                }
            }
            // In the editor, PlayerPrefs is never read, so a key without a file reads as null.
            if (UnityEngine.Application.isEditor) {
                return null;
            }
            if (!UnityEngine.PlayerPrefs.HasKey(key)) {
                return null;
            }
            return UnityEngine.PlayerPrefs.GetString(key);
        }

        public override void SaveObject(string key, string val) {
            if (Core.Logger.GetApplicationPlatform() != ApplicationPlatform.WEBPLAYER) {
                byte[] data = new ASCIIEncoding().GetBytes(val);
                Core.Logger.WriteAllBytes(DeserializeObject(key), data);
            }
            if (!UnityEngine.Application.isEditor) {
                UnityEngine.PlayerPrefs.SetString(key, val);
            }
        }

        public string DeserializeObject(string key) {
            // In the editor with a web player target, the bare key is used as the path.
            if (UnityEngine.Application.isEditor && Core.Logger.GetMagicPlatform() == MagicPlatform.WEBPLAYER) {
                return key;
            }
            return Core.Logger.GetStoragePath() + "/" + key;
        }

        /// <summary>
        /// a, C and b forward to the base class's SaveString, LoadString and LoadObject.
        /// </summary>
        public void a(string key, string value) {
            SaveString(key, value);
        }

        public string C(string key) {
            return LoadString(key);
        }

        public T b<T>(string key) where T : class {
            return LoadObject<T>(key);
        }
    }
}
