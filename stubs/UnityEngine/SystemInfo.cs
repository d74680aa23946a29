// Stands in for UnityEngine.SystemInfo: facts about the machine the player runs on (no graphics device: a null one).
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine {
    public static class SystemInfo {
        /// A stable hex id for this machine and user, like Unity's hashed hardware id on desktop.
        public static string deviceUniqueIdentifier {
            get {
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        public static string deviceModel {
            get { return RuntimeInformation.OSArchitecture + " " + Environment.MachineName; }
        }

        public static string operatingSystem {
            get { return RuntimeInformation.OSDescription; }
        }

        public static string processorType {
            get { return RuntimeInformation.ProcessArchitecture.ToString(); }
        }

        public static int processorCount {
            get { return Environment.ProcessorCount; }
        }

        /// Megahertz, as /proc/cpuinfo reports the first core; 0 where it can't be read.
        public static int processorFrequency {
            get {
                try {
                    foreach (string line in System.IO.File.ReadLines("/proc/cpuinfo")) {
                        if (line.StartsWith("cpu MHz")) {
                            return (int)double.Parse(line.Substring(line.IndexOf(':') + 1).Trim(), System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                } catch (Exception) {
                }
                return 0;
            }
        }

        /// Megabytes.
        public static int systemMemorySize {
            // This is the memory the .NET runtime sees as available, which a container or memory
            // limit can lower, where Unity reports the machine's RAM.
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }

        public static int graphicsMemorySize {
            get { return 0; }
        }

        public static string graphicsDeviceName {
            get { return "Null Device"; }
        }

        public static string graphicsDeviceVendor {
            get { return "Unity Technologies"; }
        }

        public static int graphicsDeviceID {
            get { return 0; }
        }

        public static int graphicsDeviceVendorID {
            get { return 0; }
        }

        public static string graphicsDeviceVersion {
            get { return "NULL 1.0 [1.0]"; }
        }

        public static int graphicsShaderLevel {
            get { return 30; }
        }

        public static bool supportsShadows {
            get { return false; }
        }

        public static bool supportsRenderTextures {
            get { return false; }
        }

        public static bool supportsImageEffects {
            get { return false; }
        }
    }
}
