// Stand-in for the maintenance server: an uploaded file with its SHA-512 digest.
namespace ImmsServer;

/// <summary>Bytes of a file from POST File, as the file downloads hand them back.</summary>
public sealed class StoredFile
{
    public long Id { get; init; }
    public string Name { get; init; }
    public string ContentType { get; init; }
    public byte[] Content { get; init; }
    public byte[] Digest { get; init; }
}
