/*
 * Base of every config section; ConfigManager matches loaded sections against it by type. Its one
 * field takes the xsi:noNamespaceSchemaLocation attribute when XML is read.
 */
using System.Xml;
using System.Xml.Serialization;
using ProtoBuf;


[XmlType("Section")]
public class XmlSection {

	[XmlAttribute("noNamespaceSchemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
	public string IgnoreThisSchemaLocation;

}
