using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Jaltalia.Collections;
using Jaltalia.Io;
using Jaltalia.Serialization.Internal;
using Jaltalia.Xml.Linq;

namespace Jaltalia.Serialization
{
    /// <summary>
    /// <para>Provides serialization from and to strings</para>
    /// </summary>
    public static class SerializationHelper
    {
        private const int DefaultBufferSize = 2048;

        private static readonly XmlWriterSettings defaultWriterSettings = new XmlWriterSettings { Indent = true };
        /// <summary>
        /// CloseOutput lets disposing the writer also dispose the deflate stream, which flushes the
        /// final compressed block.
        /// </summary>
        private static readonly XmlWriterSettings compressedWriterSettings = new XmlWriterSettings { CloseOutput = true, OmitXmlDeclaration = true, CheckCharacters = false };
        private static readonly XmlWriterSettings toStringWriterSettings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true };
        /// <summary>
        /// CloseInput means disposing a reader from these factories also closes the stream or text
        /// reader it was given.
        /// </summary>
        private static readonly XmlReaderSettings defaultReaderSettings = new XmlReaderSettings
                                                                              {
                                                                                  IgnoreComments = true,
                                                                                  IgnoreProcessingInstructions = true,
                                                                                  IgnoreWhitespace = true,
                                                                                  CloseInput = true,
                                                                                  CheckCharacters = false
                                                                              };

        /// <summary>
        /// string[] is registered as a known type so string arrays held in object-typed members can
        /// be written and read back.
        /// </summary>
        private static readonly System.Collections.Generic.IEnumerable<Type> knownTypes = new [] { typeof(string[]) };

        private static XmlObjectSerializer CreateSerializer(Type rootType)
        {
            return new DataContractSerializer(rootType, knownTypes);
        }

        /// <summary>
        /// Serializes the specified object to XML.
        /// </summary>
        /// <param name="graph">The object to be serialized.</param>
        /// <returns>
        /// The <paramref name="graph"/> as an XML formatted string.
        /// </returns>
        /// <remarks>
        /// Does not throw an exception when the graph cannot be serialized.
        /// If the graph cannot be serialized a string representation of the graph is returned.
        /// </remarks>
        public static string ToString(object graph)
        {
            if (graph == null)
            {
                return "<null>";
            }

            var type = graph.GetType();
            var typeInfo = TypeInfo.Get(type);
            // Types carrying streams, primitive types and non-serializable types fall back to
            // ToString so this method never throws on them.
            if (typeInfo.ContainsStream || typeInfo.IsPrimitiveType || !typeInfo.IsSerializable)
            {
                return graph.ToString();
            }

            // Message contracts are written as a full message envelope; everything else goes
            // through the data contract serializer.
            return typeInfo.IsMessageContract
                       ? MessageToXml(graph, type, typeInfo.XmlNamespace)
                       : DataContractToString(type, graph);
        }

        /// <summary>
        /// This is a special method for the HTML rendering or presenters. It uses the type to resolve the root element name.
        /// This avoids problems with inherited classes where the actual runtime type would identify with an element name
        /// that is not known in any of the namespaces.
        /// </summary>
        /// <param name="graph">The graph.</param>
        /// <returns>The <paramref name="graph"/> serialized as string.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static string DataContractToString(object graph)
        {
            if (graph == null)
            {
                return "<null>";
            }
            return DataContractToString(graph.GetType(), graph);
        }

        private static string DataContractToString(Type type, object graph)
        {
            var sb = new StringBuilder(DefaultBufferSize);
            // The writer is disposed before the builder is read, so buffered output is flushed
            // into sb.
            using (var w = XmlWriter.Create(sb, toStringWriterSettings))
            {
                try
                {
                    CreateSerializer(type).WriteObject(w, graph);
                }
                catch (ArgumentException)
                {
                    // Returning from inside the using still disposes the writer; the partial XML
                    // in sb is discarded.
                    return graph.ToString();
                }
                catch (SerializationException)
                {
                    return graph.ToString();
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Serializes the specified object to XML.
        /// </summary>
        /// <typeparam name="T">Type of the object to be serialized.</typeparam>
        /// <param name="graph">The object to be serialized.</param>
        /// <returns>
        /// The <paramref name="graph"/> as an XML formatted string.
        /// </returns>
        /// <exception cref="SerializationException"><paramref name="T"/> is not serializable.</exception>
        /// <seealso cref="ToString"/>
        public static string ToXml<T>(T graph)
        {
            var type = GetTypeForSerialization(graph);
            var typeInfo = TypeInfo.Get(type);
            return !typeInfo.IsMessageContract ? DataContractToXml(graph, type) : MessageToXml(graph, type, typeInfo.XmlNamespace);
        }

        private static string DataContractToXml<T>(T graph, Type type)
        {
            using (var ms = IoHelper.CreateRecyclableMemoryStream("ToXml", DefaultBufferSize))
            {
                CreateSerializer(type).WriteObject(ms, graph);
                // GetBuffer returns the whole pooled buffer, so only the bytes up to Position are
                // decoded. Position equals the written length because nothing rewinds the stream.
                return Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Position);
            }
        }

        /// <summary>
        /// <para>Serializes the specified object to a Xml encoded as binary and compressed using the DeflateStream algorithm.</para>
        /// <para>
        /// If the type of <paramref name="graph"/> is declared an interface, then the type of <paramref name="graph"/> is used for serialization.
        /// </para>
        /// </summary>
        /// <typeparam name="T">
        /// A type implementing <see cref="IXmlSerializable"/>.
        /// If this type is not serializable the behaviour is undefined unless the real type of <paramref name="graph"/> can be serialized.
        /// </typeparam>
        /// <param name="graph">The object to serialize.</param>
        /// <returns>The <paramref name="graph"/> serialized as binary encoded XML and compressed using the DeflateStream algorithm.</returns>
        public static byte[] ToBinaryXml<T>(this T graph)
        {
            var type = GetTypeForSerialization(graph);
            // The memory stream outlives the deflate stream (leaveOpen true), so ms.ToArray runs
            // only after the compressor has been disposed and flushed.
            using (var ms = new MemoryStream(DefaultBufferSize))
            {
                using (var deflateStream = new DeflateStream(ms, CompressionMode.Compress, true))
                {
                    using (var xmlWriter = CreateBinaryXmlWriter(deflateStream))
                    {
                        // The nested usings must close in this order: writer, then deflate stream,
                        // otherwise the compressed output is truncated.
                        CreateSerializer(type).WriteObject(xmlWriter, graph);
                    }
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// <para>Serializes the <see cref="XmlReader"/> to a Xml encoded as binary and compressed using the DeflateStream algorithm.</para>
        /// <para>Usefull for extracting a chunk of XML from a larger XML data entity.</para>
        /// </summary>
        /// <param name="reader">The <see cref="XmlReader"/> to serialize.</param>
        /// <returns>The <paramref name="reader"/> as binary encoded XML and compressed using the DeflateStream algorithm.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "EnsureNotNull executes")]
        public static byte[] ToBinaryXml(this XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // MoveToContent skips the declaration and whitespace so ReadSubtree starts at the root
            // element; the reader is left positioned past that element afterwards.
            reader.MoveToContent();
            using (var ms = new MemoryStream())
            {
                using (var deflateStream = new DeflateStream(ms, CompressionMode.Compress, true))
                {
                    using (var xmlWriter = CreateBinaryXmlWriter(deflateStream))
                    {
                        xmlWriter.Write(reader.ReadSubtree());
                    }
                }
                return ms.ToArray();
            }
        }

        private static Type GetTypeForSerialization<T>(T graph)
        {
            // A null graph falls back to the declared type; otherwise the runtime type is used, so
            // a subclass is written under its own contract name.
            Type type = graph == null ? typeof(T) : graph.GetType();
            EnsureTypeIsSerializable(type);
            return type;
        }

        /// <summary>
        /// Deserializes the specified object.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="xml">The XML that should be deserialized.</param>
        /// <returns>
        /// <para>The specified XML is deserialized into an object.</para>
        /// <para>The object can be cast to the specified type.</para>
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="xml"/> is <c>null</c> or empty.</exception>
        /// <exception cref="SerializationException"><paramref name="type"/> is not serializable.</exception>
        public static object ToObject(Type type, string xml)
        {
            if (xml.IsNullOrEmpty())
            {
                throw new ArgumentNullException("xml");
            }
            EnsureTypeIsSerializable(type);
            var typeInfo = TypeInfo.Get(type);
            return !typeInfo.IsMessageContract ? XmlToDataContract(type, xml) : XmlToMessage(type, xml, typeInfo);
        }

        private static object XmlToDataContract(Type type, string xml)
        {
            // The rented buffer may be longer than the encoded text, so only the first length
            // bytes are wrapped.
            var (bytesBuffer, length) = Encoding.UTF8.GetBufferedBytes(xml);
            try
            {
                using (var ms = new MemoryStream(bytesBuffer, 0, length))
                {
                    // A null result from ReadObject is turned into an assertion failure, so
                    // callers never receive null.
                    return JaltaliaAssert.IsNotNull(CreateSerializer(type).ReadObject(ms), nameof(CreateSerializer) + "(type).ReadObject(stream)");
                }
            }
            finally
            {
                // The buffer goes back to the pool even when deserialization throws; the memory
                // stream over it is already disposed by then.
                IoHelper.Return(bytesBuffer);
            }
        }

        private static void EnsureTypeIsSerializable(Type type)
        {
            var typeInfo = TypeInfo.Get(type);
            // Message contracts pass even when not marked serializable, because they are handled
            // by the message converter instead.
            if (!typeInfo.IsSerializable && !typeInfo.IsMessageContract)
            {
                throw new SerializationException(JaltaliaErrors.TypeIsNotSerializable.FormatWith(type));
            }
        }

        /// <summary>
        /// Deserializes the specified object.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="binaryXml">The XML encoded as binary and compressed using the DeflateStream algorithm.</param>
        /// <returns>
        /// <para>The specified <paramref name="binaryXml"/> is deserialized into an object.</para>
        /// <para>The object can be cast to the specified type.</para>
        /// </returns>
        public static object ToObject(Type type, byte[] binaryXml)
        {
            // Null and empty arrays are both reported as ArgumentNullException.
            if (binaryXml.IsNullOrEmpty())
            {
                throw new ArgumentNullException("binaryXml");
            }
            EnsureTypeIsSerializable(type);
            using (var ms = new MemoryStream(binaryXml))
            {
                // Disposing the deflate stream also disposes ms, as leaveOpen is not set; the
                // input array itself is untouched.
                using (var deflateStream = new DeflateStream(ms, CompressionMode.Decompress))
                {
                    using (var xmlReader = CreateBinaryXmlReader(deflateStream))
                    {
                        return JaltaliaAssert.IsNotNull(CreateSerializer(type).ReadObject(xmlReader), nameof(CreateSerializer) + "(type).ReadObject(xmlReader)");
                    }
                }
            }
        }

        /// <summary>
        /// Deserializes the specified object.
        /// </summary>
        /// <typeparam name="TDataContract">The type of the object.</typeparam>
        /// <param name="xml">The XML that should be deserialized.</param>
        /// <returns>
        /// <para>The specified XML is deserialized into an object.</para>
        /// <para>The object can be cast to the specified type.</para>
        /// </returns>
        /// <exception cref="SerializationException"><paramref name="TDataContract"/> is not serializable.</exception>
        public static TDataContract ToObject<TDataContract>(string xml)
        {
            return (TDataContract)ToObject(typeof(TDataContract), xml);
        }

        /// <summary>
        /// Deserializes the specified object.
        /// </summary>
        /// <typeparam name="TDataContract">The type of the object.</typeparam>
        /// <param name="binaryXml">The XML encoded as binary and compressed using the DeflateStream algorithm.</param>
        /// <returns>
        /// <para>The specified <paramref name="binaryXml"/> is deserialized into an object.</para>
        /// <para>The object can be cast to the specified type.</para>
        /// </returns>
        public static TDataContract ToObject<TDataContract>(this byte[] binaryXml)
        {
            return (TDataContract)ToObject(typeof(TDataContract), binaryXml);
        }

        /// <summary>
        /// Determines whether the specified type is a message contract.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        /// True if the specified <paramref name="type"/> is a message contract,
        /// otherwise false.
        /// </returns>
        public static bool IsMessageContract(Type type)
        {
            return TypeInfo.Get(type).IsMessageContract;
        }

        /// <summary>
        /// Determines whether the specified type is decorated with <see cref="DataContractAttribute"/>.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        /// True if the specified <paramref name="type"/> is decorated with <see cref="DataContractAttribute"/>,
        /// otherwise false.
        /// </returns>
        public static bool IsDataContract(Type type)
        {
            return TypeInfo.Get(type).IsDataContract;
        }

        /// <summary>
        /// Gets the qualified Xml name corresponding with the Xml representation of the type
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        /// String representation of the object identifier in the form
        /// "localName"               representing the object in the "Xml namespace"
        /// "{namespace}localName"    representing the object in the"namespace".
        /// </returns>
        public static string GetQualifiedXmlName(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            return TypeInfo.Get(type).QualifiedXmlName;
        }

        /// <summary>
        /// This is the base namespace that all DataContracts are using.
        /// </summary>
        internal const string DataContractXsdBaseNamespace = "http://schemas.datacontract.org/2004/07/";

        /// <summary>
        /// Built once; lookups are per character when sanitizing file name segments.
        /// </summary>
        private static readonly ICollection<char> invalidPathChars = Path.GetInvalidPathChars().ToHashSet();

        /// <summary>
        /// Generates the filename from URI.
        /// </summary>
        /// <param name="uriString">The URI string.</param>
        internal static string FilenameFromUri(string uriString)
        {
            var path = new StringBuilder();

            if (uriString.IsNullOrEmpty())
            {
                Add(path, "noNamespace");
            }
            else
            {
                // A string that is not a valid relative or absolute URI produces no segment,
                // giving just ".xsd".
                if (Uri.TryCreate(uriString, UriKind.RelativeOrAbsolute, out var uri))
                {
                    if (uri.IsAbsoluteUri)
                    {
                        var asUrlString = uri.AbsoluteUri;
                        if (asUrlString.StartsWith(DataContractXsdBaseNamespace, StringComparison.Ordinal))
                        {
                            // this is a DataContract so shorten it to match the namespace.
                            var length = asUrlString.Length - DataContractXsdBaseNamespace.Length; // ignore the leading /
                            if (asUrlString.EndsWith("/", StringComparison.Ordinal))
                            {
                                length--;
                            }
                            // is it greater then 0 to make sure it's not located 1 characters from the back representing an empty string
                            if (length > 0)
                            {
                                Add(path, asUrlString.Substring(DataContractXsdBaseNamespace.Length, length).Replace('/', '.'));
                            }
                            else
                            {
                                Add(path, "schema");
                            }
                        }
                        else
                        {
                            Add(path, uri.Host);
                            var absolutePath = uri.AbsolutePath;
                            if (absolutePath.EndsWith("/", StringComparison.Ordinal))
                            {
                                absolutePath = absolutePath.Substring(0, absolutePath.Length - 1);
                            }
                            Add(path, absolutePath.Replace('/', '.'));
                        }
                    }
                    else
                    {
                        // Relative URIs keep their original text with slashes turned into dots.
                        Add(path, uri.OriginalString.Replace('/', '.'));
                    }
                }
            }

            // The extension is appended in every branch, including the empty and unparseable
            // cases.
            path.Append(".xsd");
            return path.ToString();
        }

        /// <summary>
        /// Adds the specified segment to the path buffer excluding any invalid path characters.
        /// </summary>
        /// <param name="path">The buffer to add the path to.</param>
        /// <param name="segment">The segment.</param>
        private static void Add(StringBuilder path, string segment)
        {
            if (segment == null)
            {
                return;
            }
            foreach (var c in segment)
            {
                // Only invalid path characters are dropped; invalid file name characters such as
                // ':' or '?' may still remain.
                if (!invalidPathChars.Contains(c))
                {
                    path.Append(c);
                }
            }
        }

        /// <summary>
        /// Removes all namespace references and xmlns attributes from a document
        /// </summary>
        /// <param name="xml">The XML.</param>
        /// <returns>returns the stripped version of the xml</returns>
        public static string RemoveNamespaces(string xml)
        {
            // Parsing into an XElement drops the XML declaration from the result, and the output
            // is re-indented.
            return XElement.Parse(xml).RemoveNamespaces().ToString();
        }

        #region XmlReader factory methods

        /// <summary>
        /// Creates an XML reader for the input stream using the default settings.
        /// </summary>
        public static XmlReader CreateXmlReader(Stream input)
        {
            return XmlReader.Create(input, defaultReaderSettings);
        }

        /// <summary>
        /// Creates an XML writer for the output stream using the default settings.
        /// </summary>
        public static XmlWriter CreateXmlWriter(Stream output)
        {
            return XmlWriter.Create(output, defaultWriterSettings);
        }

        /// <summary>
        /// Creates an XML reader for the input text reader using the default settings.
        /// </summary>
        public static XmlReader CreateXmlReader(TextReader input)
        {
            return XmlReader.Create(input, defaultReaderSettings);
        }

        /// <summary>
        /// Creates an XML writer for the output string builder using the default settings.
        /// </summary>
        public static XmlWriter CreateXmlWriter(StringBuilder output)
        {
            return XmlWriter.Create(output, defaultWriterSettings);
        }

        /// <summary>
        /// Creates an XML reader for the input string using the default settings.
        /// </summary>
        public static XmlReader CreateXmlReader(string input)
        {
            return CreateXmlReader(new StringReader(input));
        }

        /// <summary>
        /// Creates an XML reader for the input stream that decompresses gzipped streams using the deflate algorithm.
        /// </summary>
        public static XmlReader CreateDecompressingXmlReader(Stream input)
        {
            // The deflate stream does not leave input open, so disposing the returned reader
            // closes the caller's stream as well.
            return XmlReader.Create(new DeflateStream(input, CompressionMode.Decompress),
                                    defaultReaderSettings);
        }

        /// <summary>
        /// Creates an XML writer for the output gzip stream using the deflate algorithm.
        /// </summary>
        public static XmlWriter CreateCompressingXmlWriter(Stream output)
        {
            // leaveOpen is true here, so disposing the writer finishes the compressed data but
            // leaves the caller's stream open.
            return XmlWriter.Create(new DeflateStream(output, CompressionLevel.Fastest, true),
                                    compressedWriterSettings);
        }

        /// <summary>
        /// Creates an XML reader for the input stream that returns XML inflated from an XML binary stream.
        /// </summary>
        public static XmlReader CreateBinaryXmlReader(Stream input)
        {
            // Max quotas lift the default limits on string, array and depth sizes, so very large
            // documents are accepted.
            return XmlDictionaryReader.CreateBinaryReader(input, XmlDictionaryReaderQuotas.Max);
        }

        /// <summary>
        /// Creates an XML writer for the output stream that writes the XML in binary encoding.
        /// </summary>
        public static XmlWriter CreateBinaryXmlWriter(Stream output)
        {
            // No dictionary or session is used, so readers need none to decode the output.
            return XmlDictionaryWriter.CreateBinaryWriter(output, null, null, false);
        }
        #endregion

        private static string MessageToXml<T>(T graph, Type type, string xmlNamespace)
        {
            using (var message = TypedMessageConverter.Create(type, null, xmlNamespace).ToMessage(graph))
            {
                using (var ms = IoHelper.CreateRecyclableMemoryStream("MessageToXml", DefaultBufferSize))
                {
                    using (var xmlWriter = XmlWriter.Create(ms, toStringWriterSettings))
                    {
                        message.WriteMessage(xmlWriter);
                    }
                    // The first three bytes are skipped on the assumption that the UTF-8 writer
                    // emits a byte order mark; the decoded length is reduced to match.
                    return Encoding.UTF8.GetString(ms.GetBuffer(), 3, (int)ms.Position - 3);
                }
            }
        }

        private static object XmlToMessage(Type type, string xml, TypeInfo typeInfo)
        {
            using (var stringReader = new StringReader(xml))
            {
                using (var xmlReader = XmlReader.Create(stringReader))
                {
                    // int.MaxValue removes the header size limit for the parsed message. The
                    // message is disposed only after FromMessage has read its body.
                    using (var message = System.ServiceModel.Channels.Message.CreateMessage(xmlReader, int.MaxValue, MessageVersion.Default))
                    {
                        return TypedMessageConverter.Create(type, null, typeInfo.XmlNamespace).FromMessage(message);
                    }
                }
            }
        }
    }
}
