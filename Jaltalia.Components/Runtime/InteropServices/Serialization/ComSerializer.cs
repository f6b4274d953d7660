/*
 * Turns a request object into a single-line XML ComCall string plus its parameter count. Each
 * request type's properties are fetched once through a shared cache filled by GetSortedProperties,
 * and each property becomes a parameter through CreateParameter. String values that look like XML
 * are embedded as elements rather than escaped text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Jaltalia.Collections.Concurrent;

namespace Jaltalia.Runtime.InteropServices.Serialization
{
    internal static partial class ComSerializer
    {
        /// <summary>
        /// Keyed by type handle; it has entries only for int, double, DateTime, string, long and
        /// bool.
        /// </summary>
        private static readonly IDictionary<RuntimeTypeHandle, ComParameterType> typeToParameterType = new Dictionary<RuntimeTypeHandle, ComParameterType>
        {
            { typeof(int).TypeHandle, ComParameterType.Int32 },
            { typeof(double).TypeHandle, ComParameterType.Double },
            { typeof(DateTime).TypeHandle, ComParameterType.DateTime },
            { typeof(string).TypeHandle, ComParameterType.String },
            { typeof(long).TypeHandle, ComParameterType.Int64 },
            { typeof(bool).TypeHandle, ComParameterType.Boolean },
        };

        /// <summary>
        /// Shared across calls and filled through GetValue with GetSortedProperties as the factory.
        /// </summary>
        private static readonly ICacheDictionary<RuntimeTypeHandle, ICollection<System.Reflection.PropertyInfo>> propertyCache = new CacheDictionary<RuntimeTypeHandle, ICollection<System.Reflection.PropertyInfo>>();

        /// <summary>
        /// Serializes the specified object.
        /// </summary>
        /// <param name="request">The request object.</param>
        internal static ComSerializationResult SerializeRequest(object request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            var element = CreateComCallElement(request, out var parameterCount);
            // DisableFormatting produces one line with no indentation.
            return new ComSerializationResult(parameterCount, element.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>
        /// Creates the root element.
        /// </summary>
        /// <param name="request">The value object.</param>
        /// <param name="parameterCount">The number of supported properties.</param>
        private static XElement CreateComCallElement(object request, out int parameterCount)
        {
            // The count covers every cached property, whatever its value, including null.
            var parameters = propertyCache.GetValue(request.GetType().TypeHandle, GetSortedProperties);
            parameterCount = parameters.Count;
            // Children appear in a fixed order: InvokeFlag with the constant 1, then
            // ParameterCount, then one parameter per property in cached order.
            return new XElement("ComCall", new object[]
            {
                new XElement("InvokeFlag", 1),
                new XElement("ParameterCount", parameterCount),
                new XElement("Parameters", parameters.Select(property => CreateParameter(property, request))),
            });
        }

        /// <summary>
        /// For example, "&lt;a&gt;1&lt;/a&gt;" becomes an XElement, while "&lt;a&gt;" fails to
        /// parse and is returned as the original string. "abc" and non-string values are returned
        /// unchanged.
        /// </summary>
        private static object GetPropertyValue(object value)
        {
            // Embed XML strings as elements
            if (!(value is string s) || !s.StartsWith("<", StringComparison.Ordinal) || !s.EndsWith(">", StringComparison.Ordinal))
                return value;

            // Keep the value as is when it is not an element
            try
            {
                return XElement.Parse(s);
            }
            catch (XmlException)
            {
                return value;
            }
        }
    }
}
