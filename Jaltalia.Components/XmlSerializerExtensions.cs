/*
 * Converts between objects and XML text with an XmlSerializer. Serialize writes into a recyclable
 * memory stream, rewinds it and reads it back as a string. Deserialize reads from a StringReader
 * and turns serializer failures into a SerializationException.
 */
#nullable enable

using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Jaltalia.Io;

namespace Jaltalia {
	/// <summary>
	/// Extension methods for the <see cref="XmlSerializer"/>.
	/// </summary>
	public static class XmlSerializerExtensions {

		public static string Serialize(this XmlSerializer serializer, object? value) => serializer.Serialize(value, null);

		public static string Serialize(this XmlSerializer serializer, object? value, XmlSerializerNamespaces? namespaces) {
			if (serializer == null) throw new ArgumentNullException(nameof(serializer));

			using Stream stream = IoHelper.CreateRecyclableMemoryStream();
			serializer.Serialize(stream, value, namespaces);
			// The rewind is needed because serializing leaves the position at the end; without it
			// ReadToEnd would return an empty string.
			stream.Seek(0, SeekOrigin.Begin);

			using var reader = new StreamReader(stream);
			return reader.ReadToEnd();
		}

		/// <summary>
		/// Deserializes the specified xml string.
		/// </summary>
		/// <typeparam name="T">The expected type</typeparam>
		/// <param name="serializer">The formatter.</param>
		/// <param name="value">The xml string.</param>
		/// <returns>The deserialized object value.</returns>
		public static T? Deserialize<T>(this XmlSerializer serializer, string? value) where T : class {
			// Null or empty input returns null before the serializer is checked, so a null
			// serializer goes unreported for such input.
			if (value.IsNullOrEmpty()) return null;
			if (serializer == null) throw new ArgumentNullException(nameof(serializer));

			using var reader = new StringReader(value);
			try {
				return (T)JaltaliaAssert.IsNotNull(serializer.Deserialize(reader), "serializer.Deserialize(reader)");
			}
			catch (InvalidOperationException ex) {
				throw new SerializationException(JaltaliaErrors.DeserializationError.FormatWith(value), ex);
			}
		}
	}
}
