/*
 * Config section of known hardware devices, each with a model name and screen diagonal.
 */
using System;
using System.Xml.Serialization;
using System.Linq;
using ProtoBuf;


[ProtoContract(Name = "7")]
[XmlType("AppSectionDeviceHardware")]
public class XmlAppSectionDeviceHardware : XmlSection {

	[ProtoMember(1)]
	[XmlArray]
	public XmlHardwareDevice[] Devices;
	
	//////////////////////////////////////////////////////////////////////////

	public XmlHardwareDevice GetDevice(string model) {
		// Lower-casing both sides makes the model match case-insensitive. The first match wins,
		// null means no match, and every device needs a Model.
		model = model.ToLower();

		return Devices.Where(x => x.Model.ToLower().Equals(model)).FirstOrDefault();
	}
}
