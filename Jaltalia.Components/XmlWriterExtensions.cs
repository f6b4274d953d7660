#nullable enable
using System;
using System.Xml;

namespace Jaltalia {
	/// <summary>
	/// Extension methods for the <see cref="XmlWriter"/>.
	/// </summary>
	public static class XmlWriterExtensions {

		/// <summary>
		/// Writes out an attribute using the specified value.
		/// </summary>
		/// <param name="writer">The writer to extend.</param>
		/// <param name="info">The member info</param>
		/// <param name="value">The property value to write</param>
		public static void WriteAttributeString(this XmlWriter? writer, IMemberInfo? info, string? value) {
			// The attribute name is the member name, written with no prefix or namespace.
			if (writer == null) throw new ArgumentNullException(nameof(writer));
			if (info == null) throw new ArgumentNullException(nameof(info));
			writer.WriteAttributeString(info.MemberName, value);
		}

		/// <summary>
		/// Writes out an attribute using the specified value.
		/// </summary>
		/// <param name="writer">The writer to extend.</param>
		/// <param name="info">The member info</param>
		/// <param name="value">The property value to write</param>
		public static void WriteAttributeString(this XmlWriter writer, IMemberInfo info, long value) => 
			WriteAttributeString(writer, info, XmlConvert.ToString(value));

		/// <summary>
		/// Writes out an attribute using the specified value.
		/// </summary>
		/// <param name="writer">The writer to extend.</param>
		/// <param name="info">The member info</param>
		/// <param name="value">The property value to write</param>
		public static void WriteAttributeString(this XmlWriter writer, IMemberInfo info, DateTime? value) {
			// A null date writes the attribute with a null value. Unspecified mode writes the
			// value without a time-zone offset.
			string? stringValue = value.HasValue ? XmlConvert.ToString(value.Value, XmlDateTimeSerializationMode.Unspecified) : null;
			WriteAttributeString(writer, info, stringValue);
		}

		/// <summary>
		/// Writes out an attribute using the specified value.
		/// </summary>
		/// <param name="writer">The writer to extend.</param>
		/// <param name="info">The member info</param>
		/// <param name="value">The property value to write</param>
		public static void WriteAttributeString(this XmlWriter writer, IMemberInfo info, decimal? value) {
			// XmlConvert writes decimals in invariant form, so the current culture does not change
			// the decimal separator.
			string? stringValue = value.HasValue ? XmlConvert.ToString(value.Value) : null;
			WriteAttributeString(writer, info, stringValue);
		}

		/// <summary>
		/// Writes out the current node of the specified <paramref name="reader"/> to <paramref name="writer"/> and advances to the next sibling, skipping subtrees if necessary.
		/// </summary>
		/// <param name="writer">The writer to extend.</param>
		/// <param name="reader">The reader to get nodes from.</param>
		/// <exception cref="ArgumentNullException"><para><paramref name="writer"/> is <c>null</c>.</para><para>-or-</para><para><paramref name="reader"/> is <c>null</c>.</para></exception>
		public static void Write(this XmlWriter? writer, XmlReader? reader) {
			// Copies every remaining node up to the end of the reader, not just one. WriteNode
			// itself moves past the node and its subtree to the next one.
			if (writer == null) throw new ArgumentNullException(nameof(writer));
			if (reader == null) throw new ArgumentNullException(nameof(reader));

			while (!reader.EOF) {
				// Default attributes from a schema are not written, only those present in the
				// source.
				writer.WriteNode(reader, defattr: false);
			}
		}
	}
}
