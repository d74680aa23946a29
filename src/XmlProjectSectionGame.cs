/*
 * Holds a startup edition name and an edition override flag, stored as XML attributes and as
 * protobuf members 1 and 2 under contract name "c".
 */
using ProtoBuf;

[System.Xml.Serialization.XmlType("ProjectSectionGame")]
[ProtoContract(Name = "c")]
public class XmlProjectSectionGame : XmlSection
{
	[System.Xml.Serialization.XmlAttribute]
    [ProtoMember(1)]
    public string BsStartupEdition;
	
	[System.Xml.Serialization.XmlAttribute]
    [ProtoMember(2)]
    public bool BsToggleOverrideEdition;
}
