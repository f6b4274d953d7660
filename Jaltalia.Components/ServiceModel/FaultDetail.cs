/*
 * Captures a server-side exception as plain data for a WCF fault and rebuilds an exception from it
 * on the receiving side. The first constructor copies the exception's serialization fields into
 * exceptionProperties. It can take diagnostic fields from a second exception and prefix the
 * machine's trace, and it moves Exception.Data entries into exceptionData. WriteXml and ReadXml
 * carry those three fields as XML attributes. GetOriginalException puts the properties back into a
 * SerializationInfo and calls a deserialization constructor through CreateException, falling back
 * to base types or InvalidOperationException. The known-types list, built once from all loaded
 * assemblies, names the exception types the data contract serializer may meet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;

namespace Jaltalia.ServiceModel
{
    /// <summary>Describes a WCF service fault.</summary>
    [Serializable]
    [DataContract(Namespace = "http://jaltalia.com/DataAccess")]
    [KnownType("GetKnownTypes")]
    public sealed class FaultDetail : IJaltaliaXmlSerializable
    {
        /// <summary>
        /// The SOAP XML element name used to serialize the exception type name (e.g. <c>&lt;ExceptionTypeName&gt;</c>).
        /// </summary>
        private const string TagExceptionTypeName = "ExceptionTypeName";

        /// <summary>
        /// The SOAP XML element name used to serialize exception properties (e.g. <c>&lt;ExceptionProperties&gt;</c>).
        /// </summary>
        private const string TagExceptionProperties = "ExceptionProperties";

        /// <summary>
        /// The SOAP XML element name used to serialize additional exception data e.g. <c>&lt;ExceptionData&gt;</c>).
        /// </summary>
        private const string TagExceptionData = "ExceptionData";

        /// <summary>The service exception type at the WCF service.</summary>
        [DataMember(Name = TagExceptionTypeName)]
        private string exceptionTypeName;

        /// <summary>
        /// This is usually the serialization info fields found at
        /// <see cref="Exception.GetObjectData(SerializationInfo,StreamingContext)"/>.
        /// </summary>
        [DataMember(Name = TagExceptionProperties)]
        private IDictionary<string, object> exceptionProperties;

        /// <summary>Any other exception data found at <see cref="Exception.Data"/>.</summary>
        [DataMember(Name = TagExceptionData, EmitDefaultValue = false)]
        private IDictionary<object, object> exceptionData;

        /// <summary>
        /// These keys are the field names Exception.GetObjectData writes, so they index both
        /// exceptionProperties and originalInformation directly.
        /// </summary>
        private const string tagData = "Data";
        private const string tagHelpURL = "HelpURL";
        private const string tagStackTraceString = "StackTraceString";
        private const string tagRemoteStackTraceString = "RemoteStackTraceString";
        private const string tagRemoteStackIndex = "RemoteStackIndex";
        private const string tagExceptionMethod = "ExceptionMethod";
        private const string tagHResult = "HResult";
        private const string tagSource = "Source";
        private const string tagInnerException = "InnerException";
        private const string tagMessage = "Message";

        /// <summary>
        /// exception supplies the kept type and message. original, when it is a different object,
        /// overrides only the diagnostic fields. fillRemoteStackTrace folds this machine's stack
        /// trace into the remote trace.
        /// </summary>
        internal FaultDetail(Exception exception, Exception original, bool fillRemoteStackTrace)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            // The assembly-qualified name lets Type.GetType in GetOriginalException find the type
            // when its assembly is loaded on the receiving side.
            this.exceptionTypeName = exception.GetType().AssemblyQualifiedName;

            var exceptionInformation = new SerializationInfo(
                exception.GetType(),
                new FormatterConverter());
            // GetObjectData fills the info with the base Exception fields plus any the concrete
            // type adds. Each entry lands in exceptionProperties under its serialization name.
            exception.GetObjectData(exceptionInformation, new StreamingContext(StreamingContextStates.CrossMachine));

            this.exceptionProperties = new Dictionary<string, object>(exceptionInformation.MemberCount);

            foreach (var serializationEntry in exceptionInformation)
            {
                this.exceptionProperties.Add(serializationEntry.Name, serializationEntry.Value);
            }

            // The reference comparison means a null original, or the same object passed twice,
            // keeps the exception's own values.
            if (original != null && exception != original)
            {
                var originalInformation = new SerializationInfo(original.GetType(), new FormatterConverter());
                original.GetObjectData(originalInformation, new StreamingContext(StreamingContextStates.CrossMachine));

                // Message, type and inner exception stay from exception; only these diagnostic
                // fields are taken from original.
                this.exceptionProperties[tagData] = originalInformation.GetValue(tagData, typeof(IDictionary));
                this.exceptionProperties[tagHelpURL] = originalInformation.GetString(tagHelpURL);
                this.exceptionProperties[tagStackTraceString] = originalInformation.GetString(tagStackTraceString);
                this.exceptionProperties[tagRemoteStackTraceString] = originalInformation.GetString(tagRemoteStackTraceString);
                this.exceptionProperties[tagRemoteStackIndex] = originalInformation.GetInt32(tagRemoteStackIndex);
                this.exceptionProperties[tagExceptionMethod] = originalInformation.GetString(tagExceptionMethod);
                this.exceptionProperties[tagHResult] = originalInformation.GetInt32(tagHResult);
                this.exceptionProperties[tagSource] = originalInformation.GetString(tagSource);
            }

            if (fillRemoteStackTrace)
            {
                // The value is read with "as", so a non-string value counts as no remote trace.
                // With no remote trace and a local trace T, the result is the application name,
                // "@", the machine name and ": ", then a newline, T and two newlines. With a
                // remote trace R, R and a blank line come before T.
                var remoteTrace = this.exceptionProperties[tagRemoteStackTraceString] as string;
                this.exceptionProperties[tagRemoteStackTraceString] =
                    remoteTrace.IsNullOrEmpty() ?
                    $"{EnvironmentHelper.ApplicationName}@{EnvironmentHelper.FullMachineName}: {Environment.NewLine}" +
                    $"{(this.exceptionProperties[tagStackTraceString] ?? string.Empty)}{Environment.NewLine}{Environment.NewLine}"
                    :
                    $"{EnvironmentHelper.ApplicationName}@{EnvironmentHelper.FullMachineName}: {Environment.NewLine}" +
                    $"{remoteTrace}{Environment.NewLine}{Environment.NewLine}" +
                    $"{this.exceptionProperties[tagStackTraceString]}{Environment.NewLine}{Environment.NewLine}";
            }

            // After being folded into the remote trace, the local trace is cleared and the inner
            // exception dropped. GetOriginalException later sets InnerException to the received
            // fault.
            this.exceptionProperties[tagStackTraceString] = null;
            this.exceptionProperties[tagInnerException] = null;

            var data = (IDictionary)this.exceptionProperties[tagData];
            // Data is removed from the properties and carried separately in exceptionData instead.
            this.exceptionProperties.Remove(tagData);
            // When Data is null, empty or read-only, exceptionData stays null and WriteXml writes
            // no ExceptionData element.
            if (data == null || data.Count <= 0 || data.IsReadOnly)
            {
                return;
            }

            this.exceptionData = new Dictionary<object, object>(data.Count);
            foreach (var entry in data.OfType<DictionaryEntry>())
            {
                var value = entry.Value;
                // Entries with null values are skipped, so they do not survive the round trip.
                if (value == null)
                {
                    continue;
                }

                this.exceptionData.Add(entry.Key, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FaultDetail"/> class.
        /// </summary>
        internal FaultDetail(XmlReader reader)
        {
            this.ReadXml(reader);
        }

        /// <summary>
        /// Deserializes the object data from the specified <see cref="XmlReader"/>.
        /// </summary>
        /// <param name="reader">The <see cref="XmlReader"/> that is being read.</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // The reader must be on the root element WriteXml writes. Its first attribute is taken
            // as the type name without its name being checked.
            reader.MoveToNextAttribute();
            this.exceptionTypeName = reader.Value;

            // Read moves on to the next node, expected to be ExceptionProperties. At end of input,
            // only the type name is set and exceptionProperties stays null.
            if (!reader.Read())
            {
                return;
            }

            this.exceptionProperties = new Dictionary<string, object>();
            while (reader.MoveToNextAttribute())
            {
                // Every property comes back as a string; for example, an HResult written as 5
                // reads back as "5". SerializationInfo's FormatterConverter converts it when a
                // constructor asks for an int.
                this.exceptionProperties.Add(reader.LocalName, reader.Value);
            }

            if (!reader.Read())
            {
                return;
            }

            // An element with no attributes, such as the root's end tag when WriteXml wrote no
            // data, leaves exceptionData null.
            if (!reader.HasAttributes)
            {
                return;
            }

            this.exceptionData = new Dictionary<object, object>();
            while (reader.MoveToNextAttribute())
            {
                // DecodeName reverses the EncodeLocalName used on write, so a key written as
                // "my_x0020_key" returns as "my key". Keys and values both come back as strings,
                // whatever type they had.
                this.exceptionData.Add(XmlConvert.DecodeName(reader.LocalName!), reader.Value);
            }
        }

        /// <summary>
        /// Serializes this instance as an XML node.
        /// </summary>
        /// <param name="writer">The <see cref="XmlWriter"/> that is being written to.</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteStartElement("FaultException.FaultDetail");
            // The type name is the root's only attribute, which ReadXml takes first.
            writer.WriteAttributeString(TagExceptionTypeName, this.exceptionTypeName);

            writer.WriteStartElement(TagExceptionProperties);
            if (this.exceptionProperties != null)
            {
                foreach (var item in this.exceptionProperties)
                {
                    // Convert.ToString with the invariant culture turns a null value into an empty
                    // string and writes numbers in a culture-independent form.
                    writer.WriteAttributeString(item.Key, Convert.ToString(item.Value, CultureInfo.InvariantCulture));
                }
            }
            writer.WriteEndElement();

            if (this.exceptionData != null)
            {
                writer.WriteStartElement(TagExceptionData);
                foreach (var item in this.exceptionData)
                {
                    writer.WriteAttributeString(
                        XmlConvert.EncodeLocalName(Convert.ToString(item.Key, CultureInfo.InvariantCulture)),
                        Convert.ToString(item.Value, CultureInfo.InvariantCulture));
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        internal Exception GetOriginalException(Exception faultException)
        {
            // With throwOnError false, an unknown type name yields null rather than an exception,
            // which leads to the InvalidOperationException branch.
            var exceptionType = Type.GetType(this.exceptionTypeName, throwOnError: false);
            if (exceptionType == null ||
                !typeof(Exception).IsAssignableFrom(exceptionType) ||
                this.exceptionProperties == null)
            {
                // When the type is unresolvable, is not an Exception, or no properties arrived,
                // the result is an InvalidOperationException. Its text comes from the type name
                // and the sent message, and the fault is its inner exception.
                return new InvalidOperationException(
                    JaltaliaErrors.ServerError.FormatWith(this.exceptionTypeName, this.exceptionProperties?[tagMessage]),
                    faultException);
            }

            // This fills the InnerException entry that the constructor cleared, so the rebuilt
            // exception points at the received fault.
            this.exceptionProperties[tagInnerException] = faultException;

            var exceptionInformation = new SerializationInfo(exceptionType, new FormatterConverter());
            foreach (var item in this.exceptionProperties)
            {
                // Empty strings become null again. WriteXml turns null values into empty
                // attributes, so, for example, a null HelpURL sent as "" is restored as null.
                if (item.Value is string { Length: 0 })
                {
                    exceptionInformation.AddValue(item.Key, null);
                    continue;
                }

                exceptionInformation.AddValue(item.Key, item.Value);
            }

            return this.CreateException(exceptionType, exceptionInformation);
        }

        /// <remarks>WPF <see cref="PlatformNotSupportedException"/> described at: https://stackoverflow.com/questions/17817147</remarks>
        private Exception CreateException(Type exceptionType, SerializationInfo info)
        {
            // The steps run in this order. First the type's (SerializationInfo, StreamingContext)
            // constructor is tried. If it is missing, the call recurses on the base type. If a
            // constructor throws PlatformNotSupportedException through reflection, an
            // InvalidOperationException is built from the info. CreateExceptionFallback then tries
            // the requested type's (string, Exception) constructor with that message.
            try
            {
                return this.CreateExceptionCore(exceptionType, info);
            }
            catch (MissingMethodException)
            {
                try
                {
                    // MissingMethodException is thrown when the exception class has been renamed on server side.
                    return this.CreateException(exceptionType?.BaseType, info);
                }
                catch (TargetInvocationException ex) when (ex.InnerException is PlatformNotSupportedException)
                {
                    // This usually happens on WPF platform. Even with the biggest base exception there is not viable
                    // deserialization constructor.
                    return this.CreateExceptionCore(typeof(InvalidOperationException), info);
                }
            }
            catch (TargetInvocationException ex) when (ex.InnerException is PlatformNotSupportedException)
            {
                // Some platforms (e.g. WPF) have exception constructors not complying with the basic rules.
                // We attempt to create a new exception based upon the very message (a bit unreliable, but the best to do so far).
                return this.CreateExceptionFallback(
                    exceptionType,
                    this.CreateExceptionCore(typeof(InvalidOperationException), info),
                    info);
            }
        }

        private Exception CreateExceptionCore(Type exceptionType, SerializationInfo info)
        {
            // The CrossMachine context matches the one used when the properties were captured.
            var parameters = new object[] { info, new StreamingContext(StreamingContextStates.CrossMachine) };
            return this.CreateExceptionCore(exceptionType, parameters);
        }

        private Exception CreateExceptionFallback(Type exceptionType, Exception innerException, SerializationInfo info)
        {
            try
            {
                // The message and the InvalidOperationException itself are passed in. A type
                // without a (string, Exception) constructor gives the plain
                // InvalidOperationException built from the info instead.
                var parameters = new object[] { innerException.Message, innerException };
                return this.CreateExceptionCore(exceptionType, parameters);
            }
            catch (MissingMethodException)
            {
                return this.CreateExceptionCore(typeof(InvalidOperationException), info);
            }
        }

        private Exception CreateExceptionCore(Type exceptionType, params object[] parameters)
        {
            // A null type, reached when the base-type walk passes Exception, falls back to
            // InvalidOperationException.
            exceptionType ??= typeof(InvalidOperationException);

            // NonPublic lets Activator reach protected constructors. No matching constructor
            // raises MissingMethodException, and a throwing constructor raises
            // TargetInvocationException; these are the cases CreateException handles.
            var exception = (Exception)Activator.CreateInstance(
                exceptionType,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null!,
                parameters,
                CultureInfo.InvariantCulture);
            // Data entries are copied onto the new exception's Data, replacing any value already
            // under the same key.
            if (this.exceptionData != null && this.exceptionData.Count > 0 && !exception.Data.IsReadOnly)
            {
                foreach (var entry in this.exceptionData)
                {
                    exception.Data[entry.Key] = entry.Value;
                }
            }

            return exception;
        }

        /// <summary>The string format is the exception type name.</summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            Justification = "Cannot be thrown the exceptionTypeName.")]
        public override string ToString()
        {
            return this.exceptionTypeName ?? base.ToString();
        }

        /// <summary>Gets the known serializable types.</summary>
        private static Type[] GetKnownTypes()
        {
            // The Lazy field built with CreateKnownTypes runs that method at most once, on first
            // use, even under concurrent calls.
            return knownTypes.Value;
        }

        /// <summary>Creates the known serializable types used by the WCF infrastructure.</summary>
        internal static Type[] CreateKnownTypes()
        {
            // The array types are added before any discovered type; the capacity is only a
            // starting size.
            var knownTypes = new List<Type>(350) { typeof(string[]), typeof(Exception[]) };
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                try
                {
                    // GetTypes throws ReflectionTypeLoadException when some types of an assembly
                    // cannot load. In that case, none of that assembly's types are added.
                    var exceptionTypes = Enumerable
                        .Where(assembly.GetTypes(), IsSerializableException);
                    knownTypes.AddRange(exceptionTypes);
                }
                catch (ReflectionTypeLoadException)
                {
                    /* Ignore the missing type assemblies */
                }
            }

            // Types from different assemblies can share a full name; only the first one met in
            // assembly order is kept.
            return Distinct(knownTypes);
        }

        private static Type[] Distinct(List<Type> knownTypes)
        {
            return keepFirstRecord(knownTypes);

            static Type[] keepFirstRecord(List<Type> knownTypes)
            {
                // ToLookup keeps groups and their members in insertion order, so First picks the
                // earliest added type per full name.
                return knownTypes
                    .ToLookup(keySelector: static x => x.FullName)
                    .Select(ReturnFirst)
                    .ToArray();
            }

            static Type ReturnFirst(IGrouping<string, Type> entry)
                => entry.First();
        }

        /// <summary>Determines whether the specified type is .NET serializable exception type.</summary>
        /// <returns>
        ///     <c>true</c> if the specified type is serializable exception; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        ///     For consistency reasons this method is compatible with <c>KnownTypesProvider.IsSerializableException</c>
        ///     method.
        /// </remarks>
        private static bool IsSerializableException(Type type)
        {
            var baseType = typeof(Exception);

            // The type must be serializable, non-generic, derived from Exception, visible and
            // carry exactly one of [Serializable] and [DataContract]. The != comparisons bind
            // before ^, and ^ binds before &&.
            return type.IsSerializable && // i.e. not DataContract.
                   !type.IsGenericType &&
                   baseType.IsAssignableFrom(type) &&
                   type.IsVisible &&
                   type.GetCustomAttribute<SerializableAttribute>() != null ^ type.GetCustomAttribute<DataContractAttribute>() != null;
        }

        /// <summary>Lazy singleton. Thread-safe per MSDN (http://goo.gl/ub2Qzd).</summary>
        private static readonly Lazy<Type[]> knownTypes = new Lazy<Type[]>(CreateKnownTypes);
    }
}
