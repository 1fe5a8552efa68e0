using System.Buffers;

namespace LordaLin.Imms.Utilities;

public static class StreamExtensions
{
	/// <summary>
	/// Safely copies a stream to another stream, with Apple-specific optimizations to avoid
	/// ENOTCONN (socket not connected) errors during long file operations.
	/// </summary>
	/// <param name="source">Source stream (e.g., OpenAppPackageFileAsync result)</param>
	/// <param name="destination">Destination stream (e.g., FileStream)</param>
	/// <param name="ct">Cancellation token</param>
	/// <param name="bufferSize">Buffer size for copying (default 80KB, same as CopyToAsync)</param>
	public static async Task SafeCopyToAsync(this Stream source, Stream destination, CancellationToken ct = default, int bufferSize = 81920)
	{
		ArgumentNullException.ThrowIfNull(source);
		ArgumentNullException.ThrowIfNull(destination);
		ArgumentOutOfRangeException.ThrowIfNegativeOrZero(bufferSize);

		bool isApple;
		// If the idiom check throws, the standard async copy path is used.
		try
		{
			isApple = AppDeviceIdiom.IsApple;
		}
		catch
		{
			isApple = false;
		}

		if (isApple)
		{
			// Use manual buffered copy to avoid ENOTCONN errors on Apple devices
			var buffer = ArrayPool<byte>.Shared.Rent(bufferSize);
			try
			{
				int bytesRead;
				// Reads and writes are synchronous and block the caller. Cancellation is checked
				// only between chunks. The rented buffer may be larger than bufferSize, and its
				// full length is used.
				while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
				{
					ct.ThrowIfCancellationRequested();
					destination.Write(buffer, 0, bytesRead);
				}
				destination.Flush();
			}
			finally
			{
				ArrayPool<byte>.Shared.Return(buffer, clearArray: false);
			}
			// Nothing is awaited here; this only keeps the async signature.
			await Task.CompletedTask;
		}
		else
		{
			// Use standard CopyToAsync on Android (which handles suspend/resume well)
			await source.CopyToAsync(destination, bufferSize, ct);
		}
	}
}
