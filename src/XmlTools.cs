using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Reads and writes the game's XML files. When no type is given, the type is found from the root
/// element's name (a class's XmlType name, else its class name); classes marked XmlDynamicType are
/// known to every serializer so they can stand in for their base classes.
/// </summary>
public static class XmlTools {

	private static Dictionary<string, Type> typesByName;

	private static Type[] dynamicTypes;

	private static readonly Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();

	public static string GetXmlTypeName(Type type) {
		XmlTypeAttribute attribute = (XmlTypeAttribute)Attribute.GetCustomAttribute(type, typeof(XmlTypeAttribute), false);
		if (attribute != null && !string.IsNullOrEmpty(attribute.TypeName)) {
			return attribute.TypeName;
		}
		return type.Name;
	}

	public static T LoadXml<T>(string path, bool logErrors) where T : class {
		object result = LoadXml(path, null, logErrors);
		if (result != null && !(result is T)) {
			if (logErrors) {
				Core.Logger.LogError("XmlTools.LoadXml('" + path + "'): " + result.GetType().Name + " is not a " + typeof(T).Name);
			}
			return null;
		}
		return result as T;
	}

	/// <summary>
	/// Returns null when the file can't be read or parsed (logged when logErrors).
	/// </summary>
	public static object LoadXml(string path, Type type, bool logErrors) {
		string text;
		try {
			text = File.ReadAllText(path);
		} catch (Exception e) {
			if (logErrors) {
				Core.Logger.LogException("XmlTools.LoadXml('" + path + "') failed", e, null);
			}
			return null;
		}
		return LoadXmlFromString(text, type, logErrors, null);
	}

	/// <summary>
	/// Returns null when the text can't be parsed (logged when logErrors).
	/// </summary>
	public static object LoadXmlFromString(string text, Type type, bool logErrors, Type[] extraTypes = null) {
		try {
			XmlReaderSettings settings = new XmlReaderSettings {
				DtdProcessing = DtdProcessing.Prohibit,
				XmlResolver = null
			};
			using (StringReader stringReader = new StringReader(text))
			using (XmlReader reader = XmlReader.Create(stringReader, settings)) {
				if (type == null) {
					reader.MoveToContent();
					type = FindType(reader.LocalName);
					if (type == null) {
						if (logErrors) {
							Core.Logger.LogError("XmlTools: no type for root element '" + reader.LocalName + "'");
						}
						return null;
					}
				}
				return GetSerializer(type, extraTypes).Deserialize(reader);
			}
		} catch (Exception e) {
			if (logErrors) {
				Core.Logger.LogException("XmlTools.LoadXmlFromString failed", e, null);
			}
			return null;
		}
	}

	public static void SaveXml(string path, object obj) {
		string folder = Path.GetDirectoryName(path);
		if (!string.IsNullOrEmpty(folder)) {
			Directory.CreateDirectory(folder);
		}
		File.WriteAllText(path, SaveXml(obj), Encoding.UTF8);
	}

	public static string SaveXml(object obj) {
		using (StringWriter writer = new Utf8StringWriter()) {
			GetSerializer(obj.GetType(), null).Serialize(writer, obj);
			return writer.ToString();
		}
	}

	/// <summary>
	/// A deep copy made through the XML serializer; null gives null.
	/// </summary>
	public static XmlType Clone<XmlType>(XmlType obj) where XmlType : class {
		if (obj == null) {
			return null;
		}
		return LoadXmlFromString(SaveXml(obj), obj.GetType(), true, null) as XmlType;
	}

	private static XmlSerializer GetSerializer(Type type, Type[] extraTypes) {
		Type[] known = GetKnownTypes(type);
		if (extraTypes != null && extraTypes.Length > 0) {
			return new XmlSerializer(type, known.Concat(extraTypes).Distinct().ToArray());
		}
		XmlSerializer serializer;
		if (!serializers.TryGetValue(type, out serializer)) {
			serializer = new XmlSerializer(type, known);
			serializers[type] = serializer;
		}
		return serializer;
	}

	private static Type[] GetDynamicTypes() {
		if (dynamicTypes == null) {
			dynamicTypes = typeof(XmlTools).Assembly.GetTypes()
				.Where(x => Attribute.IsDefined(x, typeof(XmlDynamicTypeAttribute), false))
				.ToArray();
		}
		return dynamicTypes;
	}

	/// <summary>
	/// The dynamic types that can stand in for a type reachable from the given one (its fields and
	/// properties, their elements, and the dynamic types taken in), so that classes of the same XML
	/// name in unrelated sections (a level's Track and a section's Track) never meet.
	/// </summary>
	private static Type[] GetKnownTypes(Type type) {
		HashSet<Type> reachable = new HashSet<Type>();
		List<Type> known = new List<Type>();
		Queue<Type> queue = new Queue<Type>();
		queue.Enqueue(type);
		while (queue.Count > 0) {
			Type current = queue.Dequeue();
			if (current == null || current.IsPrimitive || current == typeof(string) || !reachable.Add(current)) {
				continue;
			}
			if (current.IsArray) {
				queue.Enqueue(current.GetElementType());
				continue;
			}
			if (current.IsGenericType) {
				foreach (Type argument in current.GetGenericArguments()) {
					queue.Enqueue(argument);
				}
			}
			foreach (FieldInfo field in current.GetFields(BindingFlags.Public | BindingFlags.Instance)) {
				queue.Enqueue(field.FieldType);
			}
			foreach (PropertyInfo property in current.GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
				queue.Enqueue(property.PropertyType);
			}
			foreach (Type dynamicType in GetDynamicTypes()) {
				if (dynamicType != type && dynamicType != current && current.IsAssignableFrom(dynamicType) && !known.Contains(dynamicType)) {
					known.Add(dynamicType);
					queue.Enqueue(dynamicType);
				}
			}
		}
		return known.ToArray();
	}

	/// <summary>
	/// XmlType names come before plain class names; with several classes of the same XML name, a
	/// config section wins.
	/// </summary>
	private static Type FindType(string rootName) {
		if (typesByName == null) {
			Dictionary<string, Type> byXmlName = new Dictionary<string, Type>();
			Dictionary<string, Type> byClassName = new Dictionary<string, Type>();
			foreach (Type type in typeof(XmlTools).Assembly.GetTypes()) {
				if (!type.IsClass || type.IsAbstract || type.IsGenericTypeDefinition || !(type.IsPublic || type.IsNestedPublic)) {
					continue;
				}
				bool hasXmlName = Attribute.IsDefined(type, typeof(XmlTypeAttribute), false);
				Dictionary<string, Type> map = hasXmlName ? byXmlName : byClassName;
				string name = GetXmlTypeName(type);
				Type existing;
				if (map.TryGetValue(name, out existing) && typeof(XmlSection).IsAssignableFrom(existing)) {
					continue;
				}
				map[name] = type;
			}
			foreach (KeyValuePair<string, Type> entry in byClassName) {
				if (!byXmlName.ContainsKey(entry.Key)) {
					byXmlName.Add(entry.Key, entry.Value);
				}
			}
			typesByName = byXmlName;
		}
		Type result;
		return typesByName.TryGetValue(rootName, out result) ? result : null;
	}

	private class Utf8StringWriter : StringWriter {
		public override Encoding Encoding {
			get { return Encoding.UTF8; }
		}
	}
}
