using System;

/// <summary>
/// Marks a class that the config files may use in place of its base class (e.g. GameEdition for
/// an Edition): XmlTools passes every marked class to the XML serializer as a known type, and
/// ProtobufSerializer registers it as a subtype of its base class.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class XmlDynamicTypeAttribute : Attribute {
}
