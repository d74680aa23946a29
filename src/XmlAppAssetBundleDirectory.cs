/*
 * One directory of an asset bundle: the path is the element text, and NoSubdirectories is false
 * when the attribute is absent.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using ProtoBuf;


[ProtoBuf.ProtoContract]
public class XmlAppAssetBundleDirectory {

	[ProtoMember(1)]
	[XmlText]
	public string Directory;

	[ProtoMember(2)]
	[XmlAttribute]
	public bool NoSubdirectories;
}
