/*
 * Runs XSLT transformations through the MSXML COM DOMDocument and prepares XML text for them.
 * XslTransform loads the source and the stylesheet into two DOM documents and returns the
 * transformed text, wrapping any failure in an XsltException. GetXslFromMapping pulls the compiled
 * stylesheet out of a mapping document with System.Xml. ExecuteJaltaliaWorkarounds rewrites
 * placeholder tokens and dd.MM.yyyy dates with a fixed sequence of regex replacements.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Xsl;
using Jaltalia.Runtime.InteropServices.Internal;

namespace Jaltalia.Edi
{
    public static class BizTalk2002
    {
        static Type domDocumentType;
        /// <summary>
        /// The type is resolved once and cached. Version 6.0 is tried without throwing; if it is
        /// not registered, version 4.0 is looked up with throwOnError, so a machine without either
        /// fails here.
        /// </summary>
        static Type DomDocumentType => domDocumentType ??= Type.GetTypeFromProgID("Msxml2.DOMDocument.6.0", false) ??
                                                           Type.GetTypeFromProgID("Msxml2.DOMDocument.4.0", true);

        static ComWrapper<dynamic> CreateDomDocument(string xml)
        {
            // The wrapper owns the COM object: on success the caller must dispose it, and if
            // loadXML or setProperty fails it is disposed before the exception is rethrown.
            var document = new ComWrapper<dynamic>(Activator.CreateInstance(DomDocumentType));
            try
            {
                document.Instance.loadXML(xml);
                document.Instance.setProperty("AllowXsltScript", true);
                return document;
            }
            catch
            {
                document.Dispose();
                throw;
            }
        }

        public static string XslTransform(string sourceXml, string mapping)
        {
            try
            {
                // Both documents are disposed once the transform returns its string or throws.
                using (var source = CreateDomDocument(sourceXml))
                using (var xsl = CreateDomDocument(mapping))
                    return source.Instance.transformNode(xsl.Instance);
            }
            catch (Exception e)
            {
                // The message includes the full source XML and mapping text, and the original
                // failure is kept as the inner exception.
                throw new XsltException(string.Format(CultureInfo.InvariantCulture, ComponentErrors.MappingException, sourceXml, mapping), e);
            }
        }

        [SuppressMessage("Security", "CA3075:Insecure DTD processing in XML")]
        public static string GetXslFromMapping(string mapping)
        {
            // With XmlResolver set to null, no external resources are resolved while the mapping
            // loads.
            var document = new XmlDocument { XmlResolver = null };
            document.LoadXml(mapping);
            // The mapping must contain a stylesheet under mapsource/CompiledXSL; otherwise
            // SelectSingleNode returns null and reading OuterXml throws.
            return document.SelectSingleNode("mapsource/CompiledXSL/xsl:stylesheet", GetNamespaceManager(document.NameTable)).OuterXml;
        }

        static XmlNamespaceManager GetNamespaceManager(XmlNameTable table)
        {
            var manager = new XmlNamespaceManager(table);
            manager.AddNamespace("", @"urn:schemas-microsoft-com:xml-data");
            manager.AddNamespace("b", @"urn:schemas-microsoft-com:BizTalkServer");
            manager.AddNamespace("d", @"urn:schemas-microsoft-com:datatypes");
            manager.AddNamespace("xsl", @"http://www.w3.org/1999/XSL/Transform");
            return manager;
        }

        #region Jaltalia workarounds

        static readonly Regex dateTimeElementRegex = new Regex(@">(\d{2})\.(\d{2})\.(\d{4})<", RegexOptions.Compiled);
        static readonly Regex dateTimeAttributeRegex = new Regex("=\"(\\d{2})\\.(\\d{2})\\.(\\d{4})\"", RegexOptions.Compiled);
        static readonly Regex dateTimeJaltaliaColonRegex = new Regex(@"\)(\d{2})\.(\d{2})\.(\d{4})\(", RegexOptions.Compiled);
        static readonly Regex jaltaliaPlaceholderRegex = new Regex(@"KOMSAPLACEHOLDER\d*", RegexOptions.Compiled);
        static readonly Regex jaltaliaColonRegex = new Regex(@"KOMSACOLON", RegexOptions.Compiled);
        static readonly Regex jaltaliaGreaterThanRegex = new Regex(@"KOMSAGREATERTHAN", RegexOptions.Compiled);
        static readonly Regex jaltaliaLowerThanRegex = new Regex(@"KOMSALOWERTHAN", RegexOptions.Compiled);
        static readonly Regex jaltaliaSlashRegex = new Regex(@"KOMSASLASH", RegexOptions.Compiled);
        static readonly Regex jaltaliaQuoteRegex = new Regex(@"KOMSAQUOTE", RegexOptions.Compiled);

        /// <remarks>
        ///   <para>
        ///     LibXslt does not allow format characters in dates.
        ///     Therefore: Jaltalia.Xsl has to change all dates to the W3C standard format
        ///     [yyyy-MM-dd], However Jaltalia you would have the dates as [dd.MM.yyyy] in
        ///     the XML data. We therefore temporaly set the dates in the correct format.
        ///   </para>
        ///   <para>
        ///     Another issue with LibXslt is that function calls with namespaces like
        ///     JaltaliaUtil.Custom.fn:data-with-colon have also to be changed to
        ///     JaltaliaUtilCustomfndata-with-colon.
        ///   </para>
        /// </remarks>
        public static string ExecuteJaltaliaWorkarounds(string document)
        {
            // Placeholders, the token plus any trailing digits, are removed before the date
            // rewrites run, so a placeholder beside a date does not stop it from matching.
            document = jaltaliaPlaceholderRegex.Replace(document, string.Empty);
            // Dates are only rewritten when fully bounded: >DD.MM.YYYY< becomes >YYYY-MM-DD<, and
            // the same swap applies inside quoted attribute values and between ) and (.
            document = dateTimeElementRegex.Replace(document, ">$3-$2-$1<");
            document = dateTimeAttributeRegex.Replace(document, "=\"$3-$2-$1\"");
            document = dateTimeJaltaliaColonRegex.Replace(document, ")$3-$2-$1(");
            // The token replacements run after the date rewrites, so a > or < produced from a
            // token never bounds a date that gets rewritten.
            document = jaltaliaColonRegex.Replace(document, ":");
            document = jaltaliaGreaterThanRegex.Replace(document, ">");
            document = jaltaliaLowerThanRegex.Replace(document, "<");
            document = jaltaliaSlashRegex.Replace(document, "/");
            document = jaltaliaQuoteRegex.Replace(document, @"""");
            return document;
        }

        #endregion
    }
}
