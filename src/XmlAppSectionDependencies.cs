/*
 * Config section listing dependency names as strings, each in a Dependency element.
 */
using System.Xml.Serialization;
using ProtoBuf;


[ProtoContract(Name = "6")]
[XmlType("AppSectionDependencies")]
public class XmlAppSectionDependencies : XmlSection {

	[ProtoMember(1)]
	[XmlArray]
	[XmlArrayItem("Dependency")]
	public string[] Dependencies;
}
