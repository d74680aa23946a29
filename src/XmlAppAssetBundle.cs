/*
 * Bundle kind listing directories, written as an AssetBundle element with Directory items under
 * Files; XmlAppBundle gives it protobuf subtype tag 5.
 */
using System.Xml.Serialization;
using System.Security.Cryptography;
using ProtoBuf;


[ProtoBuf.ProtoContract]
[XmlType("AssetBundle")]
public class XmlAppAssetBundle : XmlAppBundle {

	[ProtoMember(1)]
	[XmlArray("Files")]
	[XmlArrayItem("Directory")]
	public XmlAppAssetBundleDirectory[] Directories;
}
