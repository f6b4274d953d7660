using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace Jaltalia.Data
{
	/// <summary>
	///     Contains members related to deserializing query data.
	/// </summary>
	public static class QueryDataDeserializer
	{
		/// <summary>
		///     Enumerates dictionaries on the specified <see cref="Stream" />.
		/// </summary>
		/// <typeparam name="TDataRow">The type of the returned dictionary.</typeparam>
		/// <param name="stream">The <see cref="Stream" /> to read entries from.</param>
		/// <param name="objectFactory">The object factory.</param>
		/// <returns>An <see cref="IEnumerable{T}" />.</returns>
		public static IEnumerable<TDataRow> ReadQueryDataStream<TDataRow>(Stream stream,
			ObjectFactory<TDataRow> objectFactory)
		{
			// The method is an iterator, so the reader opens on the first MoveNext and is disposed
			// when enumeration ends or is abandoned.
			using (var reader = XmlReader.Create(stream))
			{
				// One dictionary is reused for every row. The factory must copy what it needs,
				// because the next row clears it.
				var result = new Dictionary<string, string>();

				while (reader.Read())
				{
					// Only Row elements that carry attributes produce a row; every other node is
					// skipped.
					if (reader.NodeType != XmlNodeType.Element || reader.Name != "Row" ||
						!reader.HasAttributes)
					{
						continue;
					}

					yield return objectFactory(AddToDictionary(result, reader));
				}
			}
		}

		private static IDictionary<string, string> AddToDictionary(Dictionary<string, string> dictionary,
			XmlReader reader)
		{
			dictionary.Clear();
			while (reader.MoveToNextAttribute())
			{
				// Add throws if a row has a repeated attribute name.
				dictionary.Add(reader.Name, reader.Value);
			}
			return dictionary;
		}
	}
}
