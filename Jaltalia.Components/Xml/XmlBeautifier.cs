using Jaltalia.Data.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Jaltalia.Xml {
	/// <summary>Provides functionality to beautify XML.</summary>
	public static class XmlBeautifier {
		private static readonly IEnumerable<string> replaceWithSpace = new[] {
			"&#x1F;"	// Units separator character.
		};

		/// <summary>
		/// CheckCharacters is off, so the writer does not reject characters that are invalid in
		/// XML.
		/// </summary>
		private static readonly XmlWriterSettings stringXmlSettings = new XmlWriterSettings() {
			CheckCharacters    = false,
			Indent             = true,
			NewLineOnAttributes= true,
			OmitXmlDeclaration = true,
			Encoding           = new System.Text.UTF8Encoding(false)
		};

		private static readonly XmlWriterSettings metaTableXmlSettings = new XmlWriterSettings() {
			Indent = true,
			OmitXmlDeclaration = true
		};

#region Methods
		/// <summary>Beautifies an XML string by parsing it and indenting the elements and attributes in a
		/// readable way.</summary>
		/// <param name="xml">The XML to beautify.</param>
		/// <returns>The beautified XML.</returns>
		public static string BeautifyXml(string xml) {
			return BeautifyXml(xml, stringXmlSettings);
		}

		/// <summary>Beautifies an XML string by parsing it and indenting the elements and attributes in a
		/// readable way.</summary>
		/// <param name="xml">The XML to beautify.</param>
		/// <param name="xmlWriterSettings">A set of XML writer settings to use when writing the XML.
		/// If NULL, NULL is returned.</param>
		/// <returns>The beautified XML.</returns>
		public static string BeautifyXml(string xml, XmlWriterSettings xmlWriterSettings) {
			// Null or empty input and null settings both return null rather than throwing.
			if (xml.IsNullOrEmpty() || xmlWriterSettings == null) {
				return null;
			}

			// Replacing the unit separator character references with spaces makes sure
			// that these characters do not end up as content in the XML document.
			System.Text.StringBuilder xmlBuilder = new System.Text.StringBuilder(
				value: xml,
				capacity: (int)(xml.Length * 1.5)
			);

			foreach (string replacement in replaceWithSpace) {
				// Every occurrence is replaced before parsing, so the parser never turns this
				// character reference into a character in the content.
				xmlBuilder.Replace(replacement, " ");
			}

			XmlDocument doc = new XmlDocument();
			// LoadXml throws XmlException on malformed XML, and this method passes that exception
			// on to the caller.
			doc.LoadXml(xmlBuilder.ToString());

			// The encoding of the XML may be specified in the declaration, so it will be used if available.
			if (doc.FirstChild is XmlDeclaration declaration) {
				// This may be the default settings instance, so make sure to not change it if it is.
				if (xmlWriterSettings == stringXmlSettings) {
					// The clone stops the encoding and declaration changes below from leaking into
					// the shared static settings that every later default call relies on.
					xmlWriterSettings = stringXmlSettings.Clone();
				}

				// The declaration needs to be present to be able to parse the encoding.
				xmlWriterSettings.OmitXmlDeclaration = false;

				// Get the encoding, and use it instead of the default one if possible.
				try {
					string encodingString = declaration.Encoding;

					// The ToLower check assumes the declaration names an encoding. A declaration
					// without an encoding attribute gives a null string, which this call does not
					// handle.
					if (encodingString.ToLower(CultureInfo.CurrentCulture) != "utf-8") {
						xmlWriterSettings.Encoding = System.Text.Encoding.GetEncoding(encodingString);
					}
				}
					// Using the default encoding in case the one specified is incorrect.
				catch (ArgumentException) {
					// Falls back to BOM-less UTF-8 when GetEncoding does not recognise the
					// declared name.
					xmlWriterSettings.Encoding = stringXmlSettings.Encoding;
				}
			}

			using (MemoryStream stream = new MemoryStream()) {
				using (XmlWriter xmlWriter = XmlWriter.Create(stream, xmlWriterSettings)) {
					doc.Save(xmlWriter);

					// GetBuffer returns the whole backing array, which can be longer than the
					// written data, so only the bytes up to Position are decoded. This read
					// happens inside the writer's using block, so the writer must already have
					// flushed everything to the stream by this point.
					return xmlWriterSettings.Encoding.GetString(stream.GetBuffer(), 0, (int)stream.Position);
				}
			}
		}

		/// <summary>Gets a beautified XML representation of a meta table.</summary>
		/// <param name="metaTable">The meta table to represent as an XML string.</param>
		/// <returns>An XML replresentation of the specified meta table.</returns>
		public static string BeautifyXml(MetaTable metaTable) {
			if (metaTable == null) {
				throw new ArgumentNullException(nameof(metaTable));
			}

			// Set up writing settings to make sure that the declaration is not added.
			var builder = new System.Text.StringBuilder();

			using (XmlWriter writer = XmlWriter.Create(builder, metaTableXmlSettings)) {
				metaTable.WriteXml(writer);
			}

			return builder.ToString();
		}
#endregion
	}
}
