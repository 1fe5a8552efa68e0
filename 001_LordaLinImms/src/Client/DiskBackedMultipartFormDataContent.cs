using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

/// <summary>
/// Multipart form data that is written once to a temporary file, so a replayed request sends the
/// same bytes again: ReadAsStreamAsync returns that seekable file, and each send copies it from
/// the start. The file is deleted when the content is disposed.
/// </summary>
public sealed class DiskBackedMultipartFormDataContent : MultipartFormDataContent
{
    private FileStream? buffer;

    protected override async Task<Stream> CreateContentReadStreamAsync() =>
        await GetBufferAsync(CancellationToken.None).ConfigureAwait(false);

    protected override Task SerializeToStreamAsync(Stream stream, TransportContext? context) =>
        SerializeToStreamAsync(stream, context, CancellationToken.None);

    protected override async Task SerializeToStreamAsync(Stream stream, TransportContext? context, CancellationToken cancellationToken)
    {
        FileStream file = await GetBufferAsync(cancellationToken).ConfigureAwait(false);
        file.Position = 0;
        await file.CopyToAsync(stream, cancellationToken).ConfigureAwait(false);
    }

    protected override bool TryComputeLength(out long length)
    {
        if (buffer is not null)
        {
            length = buffer.Length;
            return true;
        }
        return base.TryComputeLength(out length);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            buffer?.Dispose();
        base.Dispose(disposing);
    }

    private async Task<FileStream> GetBufferAsync(CancellationToken ct)
    {
        if (buffer is null)
        {
            var file = new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None,
                                      81920, FileOptions.DeleteOnClose | FileOptions.Asynchronous);
            await base.SerializeToStreamAsync(file, null, ct).ConfigureAwait(false);
            file.Position = 0;
            buffer = file;
        }
        return buffer;
    }
}
