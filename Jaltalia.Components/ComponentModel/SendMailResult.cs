using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Jaltalia.Diagnostics;

namespace Jaltalia.ComponentModel
{
	/// <summary>
	/// Represents the result of an attempt to send a mail message.
	/// </summary>
	/// <remarks>Use this class instead of using the raw outlook API.
	/// This was (re)written for the usage with dynamic Outlook mail item result.
	/// </remarks>
	public sealed class SendMailResult
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="SendMailResult"/> class.
		/// </summary>
		internal SendMailResult()
		{
			// The parameterless result means not sent, with an empty subject and message instead
			// of nulls.
			Subject = string.Empty;
			Message = Array.Empty<byte>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SendMailResult"/> class.
		/// </summary>
		/// <param name="wasMailSent">if set to <c>true</c> then mail was sent.</param>
		/// <param name="subject">The subject of the mail.</param>
		/// <param name="message">The MSG content as byte array.</param>
		internal SendMailResult(bool wasMailSent, string subject, byte[] message)
		{
			WasMailSent = wasMailSent;
			Subject = subject;
			Message = message;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SendMailResult"/> class from an outlook mail item.
		/// </summary>
		/// <param name="mailItem">The mail item outlook type.</param>
		internal SendMailResult(dynamic mailItem)
		{
			WasMailSent = true;
			Subject = mailItem.Subject;
			// A new GUID file name keeps concurrent saves from overwriting each other's temporary
			// file.
			var path = Path.Combine(Path.GetTempPath(),EnvironmentHelper.NewGuidString(true) + ".msg");
			mailItem.SaveAs(path);
			Message= File.ReadAllBytes(path);
			// The temporary file is deleted only if SaveAs and the read succeed; if either throws,
			// the file remains.
			File.Delete(path);
		}

		#endregion

		/// <summary>
		/// Represents whether the mail was effectively sent or not.
		/// </summary>
		public bool WasMailSent
		{
			get;
		}

		/// <summary>
		/// Represents the subjects of the sent message.
		/// </summary>
		public string Subject
		{
			get;
		}

		/// <summary>
		/// Represent the sent MSG message content.
		/// </summary>
		[SuppressMessage("Performance", "CA1819:Properties should not return arrays")]
		public byte[] Message
		{
			get;
		}
	}
}
