/*
 * Reads a certificate's subject and subject alternative names as key/value pairs and looks up a
 * value by key. Each reader passes one text and its separator characters to GetPairs of the same
 * partial class, and FindValue searches the pairs that come back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Jaltalia.Extensions
{
	public static partial class CertificateExtensions
	{
		/// <summary>
		/// The subject is one comma-separated string, while the formatted extension puts each name
		/// on its own line.
		/// </summary>
		private static readonly Char[] comma = {','};
		private static readonly Char[] newLine = {'\r', '\n'};

		public static IEnumerable<KeyValuePair<String, String>> GetSubject(this X509Certificate2 certificate)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException("certificate");
			}

			return GetPairs(certificate.Subject, comma);
		}

		public static IEnumerable<KeyValuePair<String, String>> GetSubjectAlternativeNames(this X509Certificate2 certificate)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException("certificate");
			}

			// 2.5.29.17 is the object identifier of the subject alternative name extension
			String alternativeNames = certificate.Extensions
				.OfType<X509Extension>()
				.FirstOrDefault(ext => ext.Oid?.Value == "2.5.29.17")
				?.Format(true);

			// When the certificate has no such extension, the text passed on is null.
			return GetPairs(alternativeNames, newLine);
		}

		public static String FindValue(this IEnumerable<KeyValuePair<String, String>> pairs, String key)
		{
			// Keys match case-insensitively, and only the first match counts; with no match the
			// default pair gives a null value.
			return pairs.FirstOrDefault(pair => pair.Key.Equals(key, StringComparison.OrdinalIgnoreCase)).Value;
		}
	}
}
