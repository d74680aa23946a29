/*
 * Gathers hardware and OS details into a query-style string encoded as UTF-8 Base64, and uses it
 * to derive DeviceId on platforms other than iPhone and Android. On Android the static helpers
 * read CPU data from /proc and /sys; on other platforms they return Unity's values or empty
 * strings.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;

namespace Core
{
	public class DeviceInfo
	{
		/// <summary>
		/// EncodedInfo is built first because DeviceId uses it as input outside iPhone and Android;
		/// those two platforms use deviceUniqueIdentifier instead.
		/// </summary>
		public DeviceInfo()
		{
			this.EncodedInfo = this.BuildInfoString();
			if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
			{
				this.DeviceId = App2.eK.A(SystemInfo.deviceUniqueIdentifier);
			}
			else
			{
				this.DeviceId = App2.eK.A(this.EncodedInfo);
			}
		}

		public string DeviceId { get; private set; }

		public string EncodedInfo { get; private set; }

		/// <summary>
		/// Outside Android this is processorType, which is also the fallback when the file read
		/// returns null. On Android five "CPU ..." fields are joined with ';'. When a field repeats
		/// across cores the last value wins, and a missing field stays empty, so nothing found
		/// gives ";;;;".
		/// </summary>
		public static string GetCpuInfo()
		{
			string text = SystemInfo.processorType;
			if (Application.platform == RuntimePlatform.Android)
			{
				string text2 = "/proc/cpuinfo";
				string data = Logger.F(text2);
				if (data == null)
				{
					Logger.a("could not read cpu info.", null);
				}
				else
				{
					string text3 = string.Empty;
					string text4 = string.Empty;
					string text5 = string.Empty;
					string text6 = string.Empty;
					string text7 = string.Empty;
					string[] array = data.Split(new char[]
					{
						'\n'
					});
					string[] array2 = array;
					for (int i = 0; i < array2.Length; i++)
					{
						string line = array2[i];
						if (line.StartsWith("CPU implementer"))
						{
							text3 = DeviceInfo.ParseValue(line);
						}
						else if (line.StartsWith("CPU architecture"))
						{
							text4 = DeviceInfo.ParseValue(line);
						}
						else if (line.StartsWith("CPU variant"))
						{
							text5 = DeviceInfo.ParseValue(line);
						}
						else if (line.StartsWith("CPU part"))
						{
							text6 = DeviceInfo.ParseValue(line);
						}
						else if (line.StartsWith("CPU revision"))
						{
							text7 = DeviceInfo.ParseValue(line);
						}
					}
					text = string.Concat(new string[]
					{
						text3,
						";",
						text4,
						";",
						text5,
						";",
						text6,
						";",
						text7
					});
				}
			}
			return text;
		}

		/// <summary>
		/// The file text is returned as read, without trimming. Outside Android, or when the read
		/// fails, the result is an empty string.
		/// </summary>
		public static string GetCpuMaxFrequency()
		{
			string result = string.Empty;
			if (Application.platform == RuntimePlatform.Android)
			{
				string text = "/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq";
				string data = Logger.F(text);
				if (data == null)
				{
					Logger.a("could not read cpu frequency.", null);
				}
				else
				{
					result = data;
				}
			}
			return result;
		}

		/// <summary>
		/// Same rules as GetCpuMaxFrequency, applied to the current scaling frequency.
		/// </summary>
		public static string GetCpuCurrentFrequency()
		{
			string result = string.Empty;
			if (Application.platform == RuntimePlatform.Android)
			{
				string text = "/sys/devices/system/cpu/cpu0/cpufreq/scaling_cur_freq";
				string data = Logger.F(text);
				if (data == null)
				{
					Logger.a("could not read current cpu frequency.", null);
				}
				else
				{
					result = data;
				}
			}
			return result;
		}

		/// <summary>
		/// On iPhone a non-empty "platform" value in PlayerPrefs overrides Unity's device model.
		/// </summary>
		public static string GetDeviceModel()
		{
			string text = SystemInfo.deviceModel;
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				string @string = PlayerPrefs.GetString("platform", string.Empty);
				if (!string.IsNullOrEmpty(@string))
				{
					text = @string;
				}
			}
			return text;
		}

		/// <summary>
		/// The array from AssetLoader.b() is joined with "/" into the MAC field, so ["a","b","c"]
		/// gives "a/b/c" and null gives an empty field. Values are not URL-escaped, and numbers and
		/// booleans use their default ToString forms.
		/// </summary>
		private string BuildInfoString()
		{
			string text = string.Empty;
			string[] array = App2.AssetLoader.b();
			if (array != null)
			{
				for (int i = 0; i < array.Length; i++)
				{
					text += array[i];
					if (i < array.Length - 1)
					{
						text += "/";
					}
				}
			}
			string text2 = string.Concat(new object[]
			{
				"U1&MODEL=",
				DeviceInfo.GetDeviceModel(),
				"&OS=",
				SystemInfo.operatingSystem,
				"&CPU=",
				DeviceInfo.GetCpuInfo(),
				"&CPU_COUNT=",
				SystemInfo.processorCount,
				"&CPU_FREQ=",
				DeviceInfo.GetCpuMaxFrequency(),
				"&SYS_MEM=",
				SystemInfo.systemMemorySize,
				"&VIDEO_MEMSIZE=",
				SystemInfo.graphicsMemorySize,
				"&VIDEO=",
				SystemInfo.graphicsDeviceName,
				"&GFX_VENDOR=",
				SystemInfo.graphicsDeviceVendor,
				"&GFX_DEVICEID=",
				SystemInfo.graphicsDeviceID,
				"&GFX_VENDORID=",
				SystemInfo.graphicsDeviceVendorID,
				"&GFX_APIVERSION=",
				SystemInfo.graphicsDeviceVersion,
				"&GFX_SHADERVERSION=",
				SystemInfo.graphicsShaderLevel,
				"&GFX_CAP_SHADOWS=",
				SystemInfo.supportsShadows,
				"&GFX_CAP_RENDERTEX=",
				SystemInfo.supportsRenderTextures,
				"&GFX_CAP_IMAGEFX=",
				SystemInfo.supportsImageEffects,
				"&MAC=",
				text,
				"&DEVICE=",
				SystemInfo.deviceUniqueIdentifier
			});
			byte[] bytes = Encoding.UTF8.GetBytes(text2);
			return Convert.ToBase64String(bytes);
		}

		/// <summary>
		/// Returns the text after the first colon, trimmed, or an empty string when there is no
		/// colon: "CPU part\t: 0xc07" gives "0xc07".
		/// </summary>
		private static string ParseValue(string l)
		{
			string text = string.Empty;
			int num = l.IndexOf(':');
			if (num >= 0)
			{
				text = l.Substring(num + 1);
				text = text.Trim();
			}
			return text;
		}
	}
}
