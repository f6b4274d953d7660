using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace Jaltalia.Serialization
{
    /// <summary>
    /// Binds XmlSerializer to the type of <typeparamref name="T"/> and exposes an XmlSerializer instance
    /// with proper configuration.
    /// </summary>
    /// <typeparam name="T">The type that ought to be serialized.</typeparam>
    public static class JaltaliaXmlSerializer<T>
    {
        private static readonly Lazy<XmlSerializer> defaultSerializer = new Lazy<XmlSerializer>(() => GetSerializerCore(supportBizTalk2002: false));
        private static readonly Lazy<XmlSerializer> bizTalk2002Serializer = new Lazy<XmlSerializer>(() => GetSerializerCore(supportBizTalk2002: true));

        /// <summary>
        /// Returns an XmlSerializer that intelligently traverses into all nested members and subclasses.
        /// This method does NOT support traversing into Windows Communication Foundation supporting classes such as
        /// Message Contract and XmlArray+XmlArrayItem within extended classes. To support MSMQ and WCF MessageContracts,
        /// use <see cref="GetSerializer(bool)"/> instead.
        /// </summary>
        /// <returns>An XmlSerializer for the type given in the generic parameter.</returns>
        public static XmlSerializer GetSerializer()
        {
            return defaultSerializer.Value;
        }

        /// <summary>
        /// Returns an XmlSerializer that intelligently traverses into all nested members and subclasses.
        /// It also correctly enables deep inheritance of networking attributes such as XmlElement and XmlArray / XmlArrayItem
        /// to support serializing MSMQ Messages.
        /// </summary>
        /// <returns>An XmlSerializer for the type given in the generic parameter.</returns>
        public static XmlSerializer GetSerializer(bool supportBizTalk2002)
        {
            return supportBizTalk2002 ? bizTalk2002Serializer.Value : defaultSerializer.Value;
        }

        /// <summary>
        /// <para>This is how the Windows Communication Foundation serializer serializes a message body</para>
        /// <para>
        /// The structure is:
        /// <Element>
        /// <XmlArray>
        /// <XmlArrayItem />
        /// </XmlArray>
        /// </Element>
        /// This is how the MSMQ used to send (improperly) serialized messages.
        /// This causes issues with the WCF serializer as the element nodes are shifted one property over.
        /// This code is needed to mimic this improper serialization for compatibility with the WCF implementation.
        ///
        /// The fix is simple, just clone the first item from the <see cref="XmlArrayAttribute"/> and its properties
        /// (non-recursive).
        /// The code even supports collections of collections.
        /// </para>
        /// </summary>
        private static XmlSerializer GetSerializerCore(bool supportBizTalk2002)
        {
            // One empty XmlAttributes instance is shared by every collected type; adding it
            // replaces any class-level XML attributes on those types with none.
            var overrides = new XmlAttributes();
            var attributeOverrides = new XmlAttributeOverrides();
            var t = typeof(T);

            // Without the legacy switch the serializer is built from the declared attributes
            // alone, since the override set stays empty.
            if (supportBizTalk2002)
            {
                IList<Type> typesOverrideAll = new List<Type>();
                // The walk also fills attributeOverrides with per-property array-item overrides
                // before the type-level overrides are added below.
                FillAttributeOverrides(t, typesOverrideAll, attributeOverrides);

                foreach (var typeOverrideAll in typesOverrideAll)
                {
                    // Each type appears at most once in the list, so no type receives a second
                    // type-level override here.
                    attributeOverrides.Add(typeOverrideAll, overrides);
                }
            }

            var xmlSerializer = new XmlSerializer(t, attributeOverrides);
            // Unknown attributes, elements and nodes are turned into exceptions, so input with
            // extra content fails instead of being silently skipped.
            xmlSerializer.UnknownAttribute += SerializerUnknownAttribute;
            xmlSerializer.UnknownElement += SerializerUnknownElement;
            xmlSerializer.UnknownNode += SerializerUnknownNode;

            return xmlSerializer;
        }

        private static void SerializerUnknownNode(object sender, XmlNodeEventArgs eventArgs)
        {
            throw new SerializationException(JaltaliaErrors.SerializationUnknownNode.FormatWith(eventArgs.LocalName, eventArgs.LineNumber, eventArgs.LinePosition));
        }

        private static void SerializerUnknownElement(object sender, XmlElementEventArgs eventArgs)
        {
            throw new SerializationException(JaltaliaErrors.SerializationUnknownElement.FormatWith(eventArgs.Element.Name, eventArgs.LineNumber, eventArgs.LinePosition, eventArgs.ExpectedElements));
        }

        private static void SerializerUnknownAttribute(object sender, XmlAttributeEventArgs eventArgs)
        {
            throw new SerializationException(JaltaliaErrors.SerializationUnknownAttribute.FormatWith(eventArgs.Attr.Name, eventArgs.LineNumber, eventArgs.LinePosition, eventArgs.ExpectedAttributes));
        }

        private static void FillAttributeOverrides(Type type, IList<Type> typesOverrideAll, XmlAttributeOverrides attributeOverrides)
        {
            // The visited list stops the recursion on cyclic or repeated types; null comes from
            // non-array element types or attributes without a Type.
            if (type == null || typesOverrideAll.Contains(type))
            {
                return;
            }
            // Arrays are never added to the list themselves; only their element type is visited
            // and recorded.
            if (type.IsArray)
            {
                FillAttributeOverrides(type.GetElementType(), typesOverrideAll, attributeOverrides);
            }
            else
            {
                typesOverrideAll.Add(type);
            }

            // Property types are walked recursively, so a type only reachable through a nested
            // member still gets its overrides.
            var propertyInfos = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            foreach (var propertyInfo in propertyInfos)
            {
                FillAttributeOverrides(propertyInfo.PropertyType, typesOverrideAll, attributeOverrides);

                foreach (var xmlElementAttribute in propertyInfo.GetCustomAttributes(typeof(XmlElementAttribute), true))
                {
                    // Types named by XmlElement attributes are visited too, so polymorphic members
                    // are covered.
                    FillAttributeOverrides(((XmlElementAttribute)xmlElementAttribute).Type, typesOverrideAll, attributeOverrides);
                }

                var xmlArrayItemsAttributes = propertyInfo.GetCustomAttributes(typeof(XmlArrayItemAttribute), true);

                if (xmlArrayItemsAttributes == null || xmlArrayItemsAttributes.Length == 0)
                {
                    continue;
                }

                // Only the first XmlArrayItem attribute is kept; any further ones on the same
                // property are dropped from the override.
                var toAdd = new XmlAttributes();
                var attributes = (XmlArrayItemAttribute)xmlArrayItemsAttributes[0];
                // Clearing the namespace makes array items take the namespace of the enclosing
                // array element. This mutates the attribute instance returned by reflection.
                attributes.Namespace = null;
                toAdd.XmlArrayItems.Add(attributes);

                var xmlArray = propertyInfo.GetCustomAttributes(typeof(XmlArrayAttribute), true);
                if (xmlArray != null && xmlArray.Length > 0)
                {
                    toAdd.XmlArray = (XmlArrayAttribute)xmlArray[0];
                }

                // The override is keyed by the type being walked, not the declaring type, so
                // inherited properties are overridden on each derived type visited.
                attributeOverrides.Add(type, propertyInfo.Name, toAdd);
            }

            // XmlInclude types are walked so that subclasses serialized in place of a base type
            // get the same treatment.
            foreach (var info in type.GetCustomAttributes(typeof(XmlIncludeAttribute), true))
            {
                FillAttributeOverrides(((XmlIncludeAttribute)info).Type, typesOverrideAll, attributeOverrides);
            }
        }
    }
}
