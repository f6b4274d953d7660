#nullable enable

using System;
using System.Xml;

namespace Jaltalia {

	/// <summary>
	/// Extension methods for the <see cref="XmlReader"/>.
	/// </summary>
	public static class XmlReaderExtensions {
		/// <summary>
		/// Gets the value of the next attribute within the current element.
		/// </summary>
		/// <param name="reader">The reader to extend</param>
		/// <returns>
		/// The <see cref="P:System.Xml.XmlReader.Value"/> of the current node.
		/// </returns>
		public static string? GetNextAttributeValue(this XmlReader? reader) {
			if (reader == null) throw new ArgumentNullException(nameof(reader));
			// Throws instead of returning null when the element has no further attribute, naming
			// the element.
			if (!reader.MoveToNextAttribute()) {
				throw new XmlException(JaltaliaErrors.MoveToNextAttributeFailed.FormatWith(reader.LocalName));
			}
			return reader.Value;
		}
	}
}
