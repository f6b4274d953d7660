namespace Jaltalia.Io;

using System.Diagnostics;

/// <summary>
/// Ring buffer between one writing and one reading thread. Each side asks for the contiguous span it may
/// use (blocking while there is none), copies into or out of <see cref="Buffer"/> and then advances its
/// pointer. Advancing by zero ends the side: the writer signals completion, the reader cancels.
/// </summary>
internal sealed class PipeRingBuffer : IDisposable
{
	readonly object syncRoot = new();
	int fillState;
	int readPointer;
	int writePointer;
	bool isDisposed;
	long writeCount;

	/// <summary>Milliseconds without any write after which a writer counts as stalled.</summary>
	const int StallTimeout = 1000;

	public PipeRingBuffer(int bufferSize)
	{
		if (bufferSize <= 0)
			throw new ArgumentOutOfRangeException(nameof(bufferSize));

		Buffer = new byte[bufferSize];
	}

	public byte[] Buffer { get; }

	public int BufferSize => Buffer.Length;

	/// <summary>Bytes written but not yet read.</summary>
	public int FillState { get { lock (syncRoot) return fillState; } }

	public int ReadPointer { get { lock (syncRoot) return readPointer; } }

	public int WritePointer { get { lock (syncRoot) return writePointer; } }

	/// <summary>Milliseconds a reader waits for data; <see cref="Timeout.Infinite"/> by default.</summary>
	public int ReadTimeout { get; set; } = Timeout.Infinite;

	/// <summary>Milliseconds a writer waits for room; <see cref="Timeout.Infinite"/> by default.</summary>
	public int WriteTimeout { get; set; } = Timeout.Infinite;

	public bool IsReadCanceled { get; private set; }

	public bool IsWriteDone { get; private set; }

	/// <summary>
	/// Waits for data and returns the size of the contiguous readable span; 0 when writing is done and
	/// everything was read, or when reading was cancelled.
	/// </summary>
	/// <exception cref="TimeoutException">No data within <see cref="ReadTimeout"/>.</exception>
	public int GetReadBufferSize()
	{
		lock (syncRoot)
		{
			WaitWhile(() => fillState == 0 && !IsWriteDone && !IsReadCanceled && !isDisposed, ReadTimeout);
			if (IsReadCanceled || isDisposed)
				return 0;

			return Math.Min(fillState, BufferSize - readPointer);
		}
	}

	/// <summary>
	/// Waits for room and returns the size of the contiguous writable span; 0 when reading was cancelled,
	/// writing is done or the buffer was disposed.
	/// </summary>
	/// <exception cref="TimeoutException">No room within <see cref="WriteTimeout"/>.</exception>
	public int GetWriteBufferSize()
	{
		lock (syncRoot)
		{
			WaitWhile(() => fillState == BufferSize && !IsReadCanceled && !isDisposed, WriteTimeout);
			if (IsReadCanceled || IsWriteDone || isDisposed)
				return 0;

			return Math.Min(BufferSize - fillState, BufferSize - writePointer);
		}
	}

	/// <summary>
	/// Marks <paramref name="count"/> bytes as read and returns how many were; 0 cancels reading.
	/// </summary>
	public int AdvanceReadPointer(int count)
	{
		lock (syncRoot)
		{
			try
			{
				if (count == 0)
				{
					IsReadCanceled = true;
					return 0;
				}

				if (IsReadCanceled || isDisposed)
					return 0;

				count = Math.Min(count, fillState);
				readPointer = (readPointer + count) % BufferSize;
				fillState -= count;
				return count;
			}
			finally
			{
				Monitor.PulseAll(syncRoot);
			}
		}
	}

	/// <summary>
	/// Marks <paramref name="count"/> bytes as written and returns how many were; 0 completes writing.
	/// </summary>
	public int AdvanceWritePointer(int count)
	{
		lock (syncRoot)
		{
			try
			{
				if (count == 0)
				{
					IsWriteDone = true;
					return 0;
				}

				if (IsReadCanceled || IsWriteDone || isDisposed)
					return 0;

				count = Math.Min(count, BufferSize - fillState);
				writeCount++;
				writePointer = (writePointer + count) % BufferSize;
				fillState += count;
				return count;
			}
			finally
			{
				Monitor.PulseAll(syncRoot);
			}
		}
	}

	/// <summary>
	/// Waits for the writer to complete while it still makes progress: the wait ends when writing is
	/// done, the buffer is full (nobody reads it any more), nothing was written for
	/// <see cref="StallTimeout"/> or <see cref="WriteTimeout"/> has passed. True when writing is done.
	/// </summary>
	public bool TryWaitForWriteCompleted()
	{
		lock (syncRoot)
		{
			var stopwatch = Stopwatch.StartNew();
			while (!IsWriteDone && !IsReadCanceled && !isDisposed && fillState < BufferSize)
			{
				var written = writeCount;
				var remaining = WriteTimeout == Timeout.Infinite ? StallTimeout : Math.Min(StallTimeout, WriteTimeout - (int)stopwatch.ElapsedMilliseconds);
				if (remaining <= 0 || !Monitor.Wait(syncRoot, remaining) && written == writeCount)
					break;
			}

			return IsWriteDone;
		}
	}

	public void Dispose()
	{
		lock (syncRoot)
		{
			isDisposed = true;
			Monitor.PulseAll(syncRoot);
		}
	}

	/// <summary>Waits on the lock, which the caller holds, while the condition holds.</summary>
	void WaitWhile(Func<bool> condition, int timeout)
	{
		var stopwatch = Stopwatch.StartNew();
		while (condition())
		{
			var remaining = timeout == Timeout.Infinite ? Timeout.Infinite : timeout - (int)stopwatch.ElapsedMilliseconds;
			if (timeout != Timeout.Infinite && remaining <= 0 || !Monitor.Wait(syncRoot, remaining))
				throw new TimeoutException();
		}
	}
}
