using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// One ad slot of an ad group: the GameObject it sits on and the quads the banner covers.
/// </summary>
[XmlType("XmlAdSlot"),ProtoContract]
public class XmlAdSlot
{
	/// <summary>
	/// The banner's quads as x,y,z floats in the object's local space, 12 per quad (4 corners).
	/// </summary>
	[ProtoMember(1),XmlArray]
	public List<float> AdRects = new List<float>();
	[ProtoMember(2),XmlAttribute]
	public bool DebugDrawAdRects;
	[ProtoMember(3, IsRequired = true),XmlAttribute]
	public int Id = -1;
	/// <summary>
	/// The object's parents, the scene and the object, as AdManager.LoadSceneAds keys it: "Root|Track|sceneName|Banner01".
	/// </summary>
	[ProtoMember(4),XmlAttribute]
	public string ObjectName;
}
