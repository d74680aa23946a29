/*
 * Config section of package templates, looked up by build target and base package id.
 */
using System;
using System.Xml.Serialization;
using System.Linq;
using ProtoBuf;


[ProtoContract(Name = "5")]
[XmlType("AppSectionPackages")]
public class XmlAppSectionPackages : XmlSection {

	[ProtoMember(1)]
	[XmlArray]
	public XmlAppPackage[] Packages;

	public XmlAppPackage GetPackageTemplate(MagicBuildTarget buildTarget, string packageId) {
		// Drops the last dot-separated part to get the template id, e.g. a.b.c becomes a.b. An id
		// with no dot, or whose only dot is first, stays as is. Each package needs a non-null
		// Platforms list.
		int pointIndex = packageId.LastIndexOf('.');
		// base package id
		if(pointIndex > 0) {
			packageId = packageId.Remove(pointIndex);
		} 
		return	Packages
				.Where(x => x.Platforms.Contains(buildTarget) && x.TemplateId.Equals(packageId))
				.FirstOrDefault();
	}
}
