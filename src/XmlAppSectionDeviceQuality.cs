/*
 * Config section that picks a quality setting either by exact device model or by CPU and screen
 * specs; the two lookups are independent. Each returns null when its list is absent.
 */
using System;
using System.Xml.Serialization;
using System.Linq;
using ProtoBuf;


[ProtoContract(Name = "8")]
[XmlType("AppSectionDeviceQuality")]
public class XmlAppSectionDeviceQuality : XmlSection {

	[ProtoMember(1)]
	[XmlArray]
	public XmlAppQualityByDevice[] Devices;

	[ProtoMember(2)]
	[XmlArray]
	public XmlAppQualityBySpecs[] Specs;

	//////////////////////////////////////////////////////////////////////////

	public XmlAppQuality GetQualityByDevice(string model) {
		if(Devices == null) {
			return null;
		}

		model = model.ToLower();

		return Devices.Where(x => x.Model.ToLower().Equals(model))
			.Select(x => x.Quality)
			.FirstOrDefault();
	}

	public XmlAppQuality GetQualityBySpecs(string cpu, int cpufreq, int width, int height) {
		if(Specs == null) {
			return null;
		}

		// Here "diagonal" is the pixel count width × height, e.g. 1920×1080 gives 2073600, so a
		// spec of 1280×720 (921600) is small enough.
		int diagonal = width * height;

		XmlAppQuality result = null;

		// Specs are scanned in order, and the first one matching either branch is returned, since
		// result is still null at that point and the loop breaks. A CPU name match also needs spec
		// area no larger than the screen. Otherwise the frequency rule applies when both
		// frequencies are positive and the device's is strictly higher.
		foreach(XmlAppQualityBySpecs spec in Specs) {
			int specDiag = spec.Width * spec.Height;

			if(!string.IsNullOrEmpty(spec.Cpu) && spec.Cpu.Equals(cpu) && specDiag <= diagonal) {
				if(result == null || spec.Quality.Level < result.Level) {
					result = spec.Quality;
					break;
				}
			} else if(spec.CpuFreq > 0 && cpufreq > 0 && spec.CpuFreq < cpufreq) {
				if(result == null || spec.Quality.Level > result.Level) {
					result = spec.Quality;
					break;
				}
			}
		}

		return result;
	}
}
