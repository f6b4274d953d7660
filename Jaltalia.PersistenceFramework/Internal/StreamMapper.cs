/*
 * Copies streams into blobs and exposes blob bytes as read-only memory streams. Null or empty data
 * maps to null in one direction and to the default Blob in the other.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	using Jaltalia.Mapping.Internal;

	internal sealed class StreamMapper : BlobMapper<Stream>
	{
		private StreamMapper()
		{
		}

		internal static StreamMapper Default { get; } = new StreamMapper();

		public sealed override Stream ToMember(Blob field)
		{
			if (field.UnderlyingData.IsNullOrEmpty()) { return null; }
			return new MemoryStream(field.UnderlyingData, false);
		}

		public sealed override Blob ToField(Stream member, bool throwExceptionOnError)
		{
			if (member == null) { return default; }
			long length = 0;
			if (member.CanSeek)
			{
				if ((length = member.Length) == 0L) { return default; }
				// Rewinding copies the whole content, whatever the caller's position was. A stream
				// that cannot seek is copied from its current position.
				member.Seek(0L, SeekOrigin.Begin);
			}
			var stream = new MemoryStream((int) length);
			try
			{
				member.CopyTo(stream);
				if (stream.Length == 0L)
				{
					stream.Dispose();
					return default;
				}
				// The buffer goes to the Blob undisposed. Only the empty and failure paths dispose
				// it here.
				return new Blob(stream);
			}
			catch (Exception)
			{
				stream.Dispose();
				throw;
			}
		}
	}
}
