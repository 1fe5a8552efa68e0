/*
 * Wraps a caller-supplied stream as HTTP request content that is copied to the transport with
 * blocking reads and writes through a pooled buffer. The constructor rewinds a seekable stream,
 * and the reported length is the bytes left from the current position. Disposing the content also
 * disposes the wrapped stream.
 */
using System.Buffers;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Uploads an already-materialized <see cref="Stream"/> without relying on the
/// framework's asynchronous content loader. This is safer for Android/MAUI HTTPS
/// uploads where an async native stream read can fault through the HTTP transport
/// and kill the process instead of returning a managed exception.
/// </summary>
public class SynchronousStreamContent : HttpContent
{
    private readonly Stream stream;
    private readonly int bufferSize;

    private const int DefaultBufferSize = 81920;

    internal SynchronousStreamContent(Stream source, int bufferSize = DefaultBufferSize)
    {
        stream = source ?? throw new ArgumentNullException(nameof(source));
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(bufferSize);
        this.bufferSize = bufferSize;

        // Rewinding makes the upload start at byte 0 even if the caller left the stream at its end
        // after filling it.
        if (stream.CanSeek && stream.Position != 0)
        {
            stream.Seek(0, SeekOrigin.Begin);
        }
    }

    protected override bool TryComputeLength(out long length)
    {
        // A non-seekable stream reports no length, so the request is sent without a known
        // Content-Length.
        if (stream.CanSeek)
        {
            length = Math.Max(0, stream.Length - stream.Position);
            return true;
        }

        length = 0;
        return false;
    }

    protected override Task SerializeToStreamAsync(Stream targetStream, TransportContext? context) =>
        SerializeToStreamAsync(targetStream, context, CancellationToken.None);

    protected override Task SerializeToStreamAsync(
        Stream targetStream,
        TransportContext? context,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(targetStream);

        // The pool may return a larger array than requested; reads use its full length, not
        // bufferSize.
        var buffer = ArrayPool<byte>.Shared.Rent(bufferSize);

        try
        {
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var bytesRead = stream.Read(buffer, 0, buffer.Length);
                if (bytesRead == 0)
                {
                    break;
                }

                cancellationToken.ThrowIfCancellationRequested();
                targetStream.Write(buffer, 0, bytesRead);
            }

            targetStream.Flush();
            // All work has already run synchronously, so a completed task is returned; any I/O or
            // cancellation exception is thrown directly from this call rather than stored in a
            // task.
            return Task.CompletedTask;
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (disposing)
        {
            stream.Dispose();
        }
    }
}
