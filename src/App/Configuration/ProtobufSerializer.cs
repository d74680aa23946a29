using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProtoBuf;
using ProtoBuf.Meta;

namespace App.Configuration {

	/// <summary>
	/// Config sections in protobuf form (".protobuf.bytes"): the section's contract name (or full
	/// type name) as a length-prefixed string, then the section as a protobuf message. Classes
	/// marked XmlDynamicType are registered as subtypes of their base classes (tags 100 and up, in
	/// name order).
	/// </summary>
	public static class ProtobufSerializer {

		public const string Extension = ".protobuf.bytes";

		private const int FirstDynamicTag = 100;

		private static bool modelPrepared;

		private static Dictionary<string, Type> typesByKey;

		private static readonly HashSet<string> convertedXmlPaths = new HashSet<string>();

		public static byte[] Serialize(XmlSection section) {
			PrepareModel();
			using (MemoryStream stream = new MemoryStream()) {
				BinaryWriter writer = new BinaryWriter(stream);
				writer.Write(GetKey(section.GetType()));
				writer.Flush();
				RuntimeTypeModel.Default.Serialize(stream, section);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Null when the content can't be read or is not a T (logged). A file read successfully
		/// makes its XML twin count as converted.
		/// </summary>
		public static T Deserialize<T>(ContentSource source) where T : class {
			byte[] data = source.ReadBytes();
			if (data == null) {
				return null;
			}
			PrepareModel();
			try {
				using (MemoryStream stream = new MemoryStream(data)) {
					string key = new BinaryReader(stream).ReadString();
					Type type = FindType(key);
					if (type == null || !typeof(T).IsAssignableFrom(type)) {
						Core.Logger.LogError("ProtobufSerializer: " + source + " holds unknown type '" + key + "'");
						return null;
					}
					T result = RuntimeTypeModel.Default.Deserialize(stream, null, type) as T;
					if (result != null && source is FileContentSource) {
						convertedXmlPaths.Add(GetXmlPath(source.Path));
					}
					return result;
				}
			} catch (Exception e) {
				Core.Logger.LogException("ProtobufSerializer: could not read " + source, e, null);
				return null;
			}
		}

		/// <summary>
		/// "a/GameSettings.protobuf.bytes" gives "a/GameSettings.xml".
		/// </summary>
		public static string GetXmlPath(string protobufPath) {
			if (protobufPath.EndsWith(Extension, StringComparison.OrdinalIgnoreCase)) {
				return protobufPath.Substring(0, protobufPath.Length - Extension.Length) + ".xml";
			}
			return Path.ChangeExtension(protobufPath, ".xml");
		}

		/// <summary>
		/// XML files whose protobuf twin has been read.
		/// </summary>
		public static ICollection<string> GetConvertedXmlPaths() {
			return convertedXmlPaths;
		}

		private static string GetKey(Type type) {
			ProtoContractAttribute contract = (ProtoContractAttribute)Attribute.GetCustomAttribute(type, typeof(ProtoContractAttribute), false);
			if (contract != null && !string.IsNullOrEmpty(contract.Name)) {
				return contract.Name;
			}
			return type.FullName;
		}

		private static Type FindType(string key) {
			if (typesByKey == null) {
				Dictionary<string, Type> map = new Dictionary<string, Type>();
				foreach (Type type in typeof(XmlSection).Assembly.GetTypes().Where(x => typeof(XmlSection).IsAssignableFrom(x) && !x.IsAbstract)) {
					map[GetKey(type)] = type;
				}
				typesByKey = map;
			}
			Type result;
			return typesByKey.TryGetValue(key, out result) ? result : null;
		}

		private static void PrepareModel() {
			if (modelPrepared) {
				return;
			}
			modelPrepared = true;
			IEnumerable<IGrouping<Type, Type>> byBase = typeof(XmlSection).Assembly.GetTypes()
				.Where(x => Attribute.IsDefined(x, typeof(XmlDynamicTypeAttribute), false) && x.BaseType != null)
				.GroupBy(x => x.BaseType);
			foreach (IGrouping<Type, Type> group in byBase) {
				int tag = FirstDynamicTag;
				MetaType baseType = RuntimeTypeModel.Default[group.Key];
				foreach (Type subType in group.OrderBy(x => x.FullName, StringComparer.Ordinal)) {
					baseType.AddSubType(tag++, subType);
				}
			}
		}
	}
}
