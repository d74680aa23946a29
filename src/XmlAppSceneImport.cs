/*
 * One scene entry whose element text is a resource path and whose Id attribute is a scene id; each
 * getter falls back to the other field when its own is null.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using ProtoBuf;


[ProtoBuf.ProtoContract]
public class XmlAppSceneImport {

	[ProtoMember(1)]
	[XmlText]
	public string ResourcePath;

	[ProtoMember(2)]
	[XmlAttribute("Id")]
	public string SceneId;

	///////////////////////////////////////////////////////////////////////////

	public string GetResourceId() {
		// Keeps the part after the last slash, e.g. Scenes/Level1 gives Level1; a path with no
		// slash is returned whole.
		string path = GetResourcePath();
		int lastSlash = path.LastIndexOf('/');

		if(lastSlash < 0) return path;
		return path.Substring(lastSlash + 1);
	}

	public string GetResourcePath() {
		return ResourcePath != null ? ResourcePath : SceneId;
	}

	public string GetSceneId() {
		return SceneId != null ? SceneId : ResourcePath;
	}
}
