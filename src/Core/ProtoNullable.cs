/*
 * Wraps an optional value of a value type in a boxed object so it can pass through both
 * protobuf-net and XmlSerializer. Protobuf reads it through the Value property as a ValueHolder
 * that is null when empty; XML uses ReadXml and WriteXml with an xsi:nil attribute for empty. A
 * null box means no value, so default(ProtoNullable<T>) is empty. Being a struct, it is copied on
 * assignment, and the setters change only the copy they are called on.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ProtoBuf;

namespace Core {

	[ProtoContract]
	public struct ProtoNullable<T> : IXmlSerializable where T : struct {

		private object boxedValue;

		public ProtoNullable(T? value) {
			boxedValue = value;
		}

		///////////////////////////////////////////////////////////////////////////

		[ProtoMember(1)]
		public ValueHolder Value {
			// Builds a new holder on each read.
			get {
				if (!HasValue) {
					return null;
				}
				return new ValueHolder() { Value = GetValue() };
			}
			// A null holder clears the value; otherwise the holder's Value is boxed.
			set {
				if (value == null) {
					boxedValue = null;
					return;
				}
				boxedValue = value.Value;
			}
		}

		public bool HasValue {
			get { return boxedValue != null; }
		}

		public static ProtoNullable<T> Empty {
			get { return default(ProtoNullable<T>); }
		}

		public T? ToNullable() {
			T? result = null;
			if (boxedValue != null) {
				result = (T)boxedValue;
			}
			return result;
		}

		public void SetNullable(T? value) {
			boxedValue = value;
		}

		/// <summary>
		/// Throws when empty, since unboxing null to a non-nullable value type raises
		/// NullReferenceException.
		/// </summary>
		public T GetValue() {
			return (T)boxedValue;
		}

		public void SetValue(T value) {
			boxedValue = value;
		}

		///////////////////////////////////////////////////////////////////////////

		public XmlSchema GetSchema() {
			return null;
		}

		/// <summary>
		/// Only bool and int can be read, and any other T throws. Empty text fails in Parse. The
		/// final Read moves past the element's end.
		/// </summary>
		public void ReadXml(XmlReader reader) {
			string nil = reader.GetAttribute("xsi:nil");
			if (string.IsNullOrEmpty(nil) || nil != "true") {
				string text = reader.ReadString();
				if (typeof(T) == typeof(bool)) {
					boxedValue = bool.Parse(text);
				} else if (typeof(T) == typeof(int)) {
					boxedValue = int.Parse(text);
				} else {
					throw new NotSupportedException("MagicNullable<T> cannot handle type T " + typeof(T));
				}
			} else {
				boxedValue = null;
			}
			reader.Read();
		}

		/// <summary>
		/// Values are written with ToString, e.g. true becomes "True", which bool.Parse reads back.
		/// </summary>
		public void WriteXml(XmlWriter writer) {
			if (boxedValue == null) {
				writer.WriteAttributeString("xsi:nil", "true");
			} else {
				writer.WriteString(boxedValue.ToString());
			}
		}

		///////////////////////////////////////////////////////////////////////////

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) {
				return false;
			}
			// The type must match exactly. Two empty values compare equal through object.Equals.
			if (obj.GetType() != typeof(ProtoNullable<T>)) {
				return false;
			}
			return IsEqualTo((ProtoNullable<T>)obj);
		}

		public override int GetHashCode() {
			return boxedValue != null ? boxedValue.GetHashCode() : 0;
		}

		public bool IsEqualTo(ProtoNullable<T> other) {
			return object.Equals(other.boxedValue, boxedValue);
		}

		public T GetValueOrDefault() {
			if (!HasValue) {
				return default(T);
			}
			return (T)boxedValue;
		}

		public void Clear() {
			boxedValue = null;
		}

		/// <summary>
		/// An empty value never equals any T, not even default(T): Empty == 0 is false, though
		/// GetValueOrDefault() returns 0.
		/// </summary>
		public static bool operator ==(ProtoNullable<T> left, T right) {
			if (!left.HasValue) {
				return false;
			}
			return left.GetValue().Equals(right);
		}

		public static bool operator !=(ProtoNullable<T> left, T right) {
			if (!left.HasValue) {
				return true;
			}
			return !left.GetValue().Equals(right);
		}

		public static implicit operator ProtoNullable<T>(T value) {
			return new ProtoNullable<T>(value);
		}

		///////////////////////////////////////////////////////////////////////////

		[ProtoContract]
		public class ValueHolder {

			[ProtoMember(1)]
			public T Value;
		}
	}
}
