namespace Jaltalia.Io;

using System.Diagnostics;
using Diagnostics;

/// <summary>
/// <para>
/// A high performance, single reader, single writer, ring buffered parallel IO.
/// </para>
/// </summary>
/// <remarks>
/// This class is supplies a reusable stream based on the <see cref="PipeRingBuffer"/>-class.
/// </remarks>
public class ParallelReadWriteStream : Stream
{
	static readonly JaltaliaLog logger = new(typeof(ParallelReadWriteStream));

	readonly PipeRingBuffer ringBuffer;

	/// <summary>
	/// Initializes a new instance of the <see cref="ParallelReadWriteStream"/> class.
	/// </summary>
	/// <param name="bufferSize">The buffer size of the circular buffer.</param>
	public ParallelReadWriteStream(int bufferSize) => ringBuffer = new(bufferSize);

	/// <summary>
	/// Bytes written but not yet read.
	/// </summary>
	internal int BytesLoaded => ringBuffer.FillState;

	/// <summary>
	/// Reports the equal to the internal buffer size.
	/// </summary>
	protected int BufferSize => ringBuffer.BufferSize;

	/// <summary>
	/// Reports <see langword="true"/> when writing to the internal ring buffer is done.
	/// Setting <see langword="true"/> signals the ring buffer that writing has completed;
	/// setting <see langword="false"/> has no effect.
	/// </summary>
	protected internal bool IsWriteCompleted
	{
		get => ringBuffer.IsWriteDone;

		set
		{
			// Advancing by zero bytes is the ring buffer's end-of-write signal; false is ignored
			// because writing cannot restart.
			if (value)
				ringBuffer.AdvanceWritePointer(0);
		}
	}

	/// <summary>
	/// Gets or sets a value, in milliseconds, that indicates the amount of time a reading thread will block
	/// when the internal <see cref="PipeRingBuffer"/> is empty.
	/// </summary>
	public sealed override int ReadTimeout
	{
		get => ringBuffer.ReadTimeout;
		set => ringBuffer.ReadTimeout = value;
	}

	/// <summary>
	/// Gets or sets a value, in milliseconds, that indicates the amount of time to block a writing thread, when the internal
	/// <see cref="PipeRingBuffer"/> is full, before throwing a <see cref="TimeoutException"/>.
	/// </summary>
	/// <exception cref="TimeoutException">When a writing thread exceeds the <see cref="WriteTimeout"/> duration.</exception>
	public sealed override int WriteTimeout
	{
		get => ringBuffer.WriteTimeout;
		set => ringBuffer.WriteTimeout = value;
	}

	/// <inheritdoc/>
	public sealed override bool CanTimeout => true;

	/// <summary>
	/// Gets a zero-based index of the current read-pointer within the <see cref="PipeRingBuffer"/> buffer.
	/// </summary>
	protected internal int ReadPosition => ringBuffer.ReadPointer;

	/// <summary>
	/// Gets a zero-based index of the current write-pointer within the <see cref="PipeRingBuffer"/> buffer.
	/// </summary>
	protected internal int WritePosition => ringBuffer.WritePointer;

	int GetReadBufferSize()
	{
		try
		{
			// Blocks until data arrives, writing ends, or ReadTimeout passes.
			return ringBuffer.GetReadBufferSize();
		}
		catch (TimeoutException)
		{
			HandleReadTimeout();
			throw;
		}
	}

	int GetWriteBufferSize()
	{
		int result;

		try
		{
			result = ringBuffer.GetWriteBufferSize();
		}
		catch (TimeoutException)
		{
			// The default handler throws itself, so the rethrow only runs when an override returns
			// normally.
			HandleWriteTimeout();
			throw;
		}

		// A non-positive size with no timeout means the buffer was disposed while the writer
		// waited.
		if (result <= 0)
			HandleDisposedDuringWrite();

		return result;
	}

	/// <summary>
	/// Called when the internal ring buffer reports no room to write, because it was disposed during a write.
	/// By default throws an <see cref="ObjectDisposedException"/>.
	/// </summary>
	protected virtual void HandleDisposedDuringWrite() => throw new ObjectDisposedException(typeof(ParallelReadWriteStream).Name);

	/// <summary>
	/// When an thread exceeds the <see cref="ReadTimeout"/> value this default method will be called,
	/// overridseable in sub-classed implements allowing caller-defined behavior.
	/// </summary>
	/// <exception cref="TimeoutException">Always thrown; message details are from <see cref="JaltaliaErrors.StreamReadTimeout"/>.</exception>
	protected virtual void HandleReadTimeout() => throw new TimeoutException(JaltaliaErrors.StreamReadTimeout);

	/// <summary>
	/// When an thread exceeds the <see cref="WriteTimeout"/> value this default method will be called,
	/// overridseable in sub-classed implements allowing caller-defined behavior.
	/// </summary>
	/// <exception cref="TimeoutException">Always thrown; message details are from <see cref="JaltaliaErrors.StreamWriteTimeout"/>.</exception>
	protected virtual void HandleWriteTimeout()
	{
		// Marks writing as done before throwing so the reader gets end of data instead of waiting
		// for its own timeout.
		IsWriteCompleted = true;
		throw new TimeoutException(JaltaliaErrors.StreamWriteTimeout);
	}

	/// <summary>
	/// See the <see href="https://learn.microsoft.com/dotnet/api/system.io.stream.read">MSDN documentation</see>
	/// that explains how the <see cref="Stream.Read(byte[], int, int)"/> method works.
	/// </summary>
	/// <param name="buffer">An array of bytes.
	/// <para>When this method returns, the <paramref name="buffer"/> contains the specified
	/// byte array with the values between <paramref name="offset"/> and
	/// (<paramref name="offset"/> + <paramref name="count"/> - 1) replaced by the bytes
	/// read from the current source.</para></param>
	/// <param name="offset">The zero-based byte offset in the <paramref name="buffer"/>
	/// at which to begin storing the data read from the current stream.</param>
	/// <param name="count">The maximum number of bytes to read.</param>
	/// <returns>The number of bytes read from the internal <see cref="PipeRingBuffer"/> if greater than
	/// zero; otherwise zero or less when no more data is available.
	/// </returns>
	/// <exception cref="TimeoutException">When no data arrives within <see cref="ReadTimeout"/>.</exception>
	public sealed override int Read(byte[] buffer, int offset, int count)
	{
		int readBytes = GetReadBufferSize();

		if (readBytes <= 0)
			return readBytes;

		// The ring buffer reports a contiguous span; reading is capped at the caller's count and
		// may return fewer bytes than asked.
		if (readBytes > count)
			readBytes = count;

		Buffer.BlockCopy(ringBuffer.Buffer, ringBuffer.ReadPointer, buffer, offset, readBytes);
		// Returns the amount the pointer actually advanced, which the caller receives as the read
		// count.
		return ringBuffer.AdvanceReadPointer(readBytes);
	}

	/// <summary>
	/// Reads a single byte from the internal ring buffer; returns -1 when no more data is available.
	/// </summary>
	public sealed override int ReadByte()
	{
		var size = GetReadBufferSize();

		if (size <= 0)
			return -1;

		var val = ringBuffer.Buffer[ringBuffer.ReadPointer];

		// The byte is copied out before advancing; an advance short of one means reading was
		// cancelled, reported as end of stream.
		if (ringBuffer.AdvanceReadPointer(1) != 1)
			return -1;

		return val;
	}

	/// <summary>
	/// Writes the bytes into the internal ring buffer, blocking while it is full.
	/// </summary>
	/// <param name="buffer">The bytes to write.</param>
	/// <param name="offset">The zero-based offset in <paramref name="buffer"/> to start from.</param>
	/// <param name="count">The number of bytes to write.</param>
	public sealed override void Write(byte[] buffer, int offset, int count)
	{
		// Loops because one free span may be shorter than count when the ring wraps or the reader
		// lags.
		while (count > 0)
		{
			int bufferSize = GetWriteBufferSize();

			if (bufferSize > count)
				bufferSize = count;

			Buffer.BlockCopy(buffer, offset, ringBuffer.Buffer, ringBuffer.WritePointer, bufferSize);
			offset += bufferSize;
			// count drops by what the buffer accepted, while offset moves by what was copied.
			count -= ringBuffer.AdvanceWritePointer(bufferSize);
		}
	}

	/// <summary>
	/// Writes a single byte into the internal ring buffer, blocking while it is full.
	/// </summary>
	/// <param name="value">The byte to write.</param>
	public sealed override void WriteByte(byte value)
	{
		// Waits until there is room; the returned size is not needed for one byte.
		_ = GetWriteBufferSize();
		ringBuffer.Buffer[ringBuffer.WritePointer] = value;
		ringBuffer.AdvanceWritePointer(1);
	}

	/// <inheritdoc/>
	protected override void Dispose(bool disposing)
	{
		// After a cancelled read the buffer is already shut down, so disposing again is skipped.
		if (ringBuffer.IsReadCanceled)
			return;

		// Lets a writer still running finish before the buffer is released under it.
		if (!ringBuffer.IsWriteDone)
			TryWaitForWriteCompleted();

		// A zero advance marks the read side as finished before disposal.
		ringBuffer.AdvanceReadPointer(0);
		ringBuffer.Dispose();
		base.Dispose(disposing);
	}

	/// <summary>
	/// Waits for the writer to complete; logs an error when it does not.
	/// </summary>
	void TryWaitForWriteCompleted()
	{
		if (!ringBuffer.TryWaitForWriteCompleted())
			logger.ErrorFormat(
				"Dispose during write\r\n {0}",
				new StackTrace()
			);
	}

	/// <summary>
	/// This property is not supported.
	/// </summary>
	/// <exception cref="NotSupportedException">N/A</exception>
	public sealed override long Position
	{
		get => throw new NotSupportedException();
		set => throw new NotSupportedException();
	}

	/// <summary>
	/// This method is not supported.
	/// </summary>
	/// <param name="offset">N/A</param>
	/// <param name="origin">N/A</param>
	/// <inheritdoc cref="Position"/> <inheritdoc cref="Position"/>
	public sealed override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

	/// <summary>
	/// This method is not supported.
	/// </summary>
	/// <param name="value">N/A</param>
	/// <inheritdoc cref="Position"/>
	public sealed override void SetLength(long value) => throw new NotSupportedException();

	/// <summary>
	/// Property does not need to be explained: True when <see cref="Seek(long, SeekOrigin)"/>
	/// is allowed; otherwise, always false.
	/// </summary>
	public sealed override bool CanSeek => false;

	/// <summary>
	/// Does nothing; written data goes straight into the internal ring buffer.
	/// </summary>
	public sealed override void Flush() { }

	/// <inheritdoc/>
	public sealed override bool CanRead => !ringBuffer.IsReadCanceled;

	/// <inheritdoc/>
	public sealed override bool CanWrite => !ringBuffer.IsReadCanceled && !ringBuffer.IsWriteDone;

	/// <inheritdoc cref="Position"/>
	public sealed override long Length => throw new NotSupportedException();
}
