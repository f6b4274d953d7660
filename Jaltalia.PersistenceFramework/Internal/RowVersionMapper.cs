/*
 * Converts a long to and from an eight-byte big-endian blob.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System;
	using System.Linq;
	using System.Text;

	using Jaltalia.Mapping.Internal;

	internal sealed class RowVersionMapper : BlobMapper<long>
	{
		private RowVersionMapper()
		{
		}

		internal static RowVersionMapper Default { get; } = new RowVersionMapper();

		public sealed override long ToMember(Blob field)
		{
			// Null or empty data reads as 0.
			if ((field.UnderlyingData?.Length ?? 0) == 0)
			{
				return 0L;
			}

			// Reversing the bytes gives the little-endian order that BitConverter uses on
			// little-endian hosts. For example, the bytes 00 00 00 00 00 00 01 02 read as 258.
			return (long) BitConverter.ToUInt64(field.UnderlyingData.Reverse().ToArray(), 0);
		}

		public sealed override Blob ToField(long member, bool throwExceptionOnError)
		{
			return new Blob(BitConverter.GetBytes((ulong) member).Reverse().ToArray(), member);
		}
	}
}
