/*
 * Data contract for a test mail message. To and Subject are required both in serialized data and
 * in C# object initializers. Optional members are left out of the output when they are null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Jaltalia.Test
{
	[DataContract(Namespace = "http://jaltalia.example/Jaltalia/Test")]
	public sealed class MailMessageDto
	{
		#region Data Contract Members

		[DataMember(IsRequired = true)]
		public required string To { get; set; }

		[DataMember(IsRequired = true)]
		public required string Subject { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string? Body { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string? Cc { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string? Bcc { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string? From { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string? ReplyTo { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public bool? UseSsl { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public bool? IsBodyHtml { get; set; }

		/// <summary>
		/// The private setter lets the serializer assign the value. Because deserialization skips
		/// initializers, a missing member stays null instead of an empty dictionary.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public IDictionary<string, string> AdditionalHeaders { get; private set; } = new Dictionary<string, string>();

		/// <summary>
		/// Empty dictionaries are still emitted; only null ones are omitted.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public IDictionary<string, byte[]> Attachments { get; private set; } = new Dictionary<string, byte[]>();

		#endregion
	}
}
