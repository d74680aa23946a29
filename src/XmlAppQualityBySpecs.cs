/*
 * Rule mapping a CPU name or a CPU frequency threshold to a quality setting. In the CPU name case,
 * Width times Height is the smallest screen area it accepts. XmlAppSectionDeviceQuality reads
 * these rules in list order.
 */
using System.Xml;
using System.Xml.Serialization;
using ProtoBuf;


[ProtoContract]
[XmlType("Spec")]
public class XmlAppQualityBySpecs {

	[ProtoMember(1)]
	[XmlAttribute]
	public string Cpu;

	[ProtoMember(2)]
	[XmlAttribute]
	public int CpuFreq = 0;

	[ProtoMember(3)]
	[XmlAttribute]
	public string Gfx;

	[ProtoMember(4)]
	[XmlAttribute]
	public int Height;

	[ProtoMember(5)]
	public XmlAppQuality Quality;

	[ProtoMember(6)]
	[XmlAttribute]
	public int Width;
}
