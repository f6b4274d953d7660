using System.Text;

using Jaltalia.Io;


namespace Jaltalia
{
	public static class EncodingExtensions
	{
		public static UTF8Encoding Utf8NoBom { get; } = new UTF8Encoding(false);



		internal static (byte[] BufferedBytes, int ByteCount) GetBufferedBytes (
			this Encoding encoding, string value, int additionalBytes = 0)
		{
			// Both buffers are rented; the caller must return the byte array, and only the first
			// ByteCount bytes are valid.
			var chars = value.Length.Rent<char>();

			try
			{
				// ReSharper disable once AssignNullToNotNullAttribute
				// ReSharper disable once MustUseReturnValue
				value.CopyTo(0, chars, 0, value.Length);

				// The most bytes the encoding may need for these chars plus the extra room the
				// caller asks for.
				var bytes = (encoding.GetMaxByteCount(value.Length) + additionalBytes).Rent<byte>();
				try
				{
					var numberOfBytes = encoding.GetBytes(chars, 0, value.Length, bytes, 0);

					return (bytes, numberOfBytes);
				}
				catch
				{
					// The byte buffer goes back to the pool only on failure; on success ownership
					// passes to the caller.
					bytes.Return(true);

					throw;
				} // try...catch
			}
			finally
			{
				chars.Return(true);
			}
		} // GetBufferedBytes()
	} // class EncodingExtensions
}
