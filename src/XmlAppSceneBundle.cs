/*
 * Bundle kind listing scene imports as Scene items.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Security.Cryptography;
using ProtoBuf;


[ProtoBuf.ProtoContract]
[XmlType("SceneBundle")]
public class XmlAppSceneBundle : XmlAppBundle {

	[ProtoMember(1)]
	[XmlArray]
	[XmlArrayItem(ElementName="Scene")]
	public XmlAppSceneImport[] Scenes;

	///////////////////////////////////////////////////////////////////////////

	public XmlAppSceneImport GetSceneImport(string sceneId) {
		// Matches by GetSceneId, which falls back to ResourcePath. Returns null when no scene
		// matches; Scenes must not be null.
		return Scenes.Where(x => x.GetSceneId().Equals(sceneId)).FirstOrDefault();
	}
}
