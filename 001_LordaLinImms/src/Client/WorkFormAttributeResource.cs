/*
 * Downloads the stored content or the thumbnail of a WorkFormAttribute by id. Each builder
 * resolves a path with the id formatted in the invariant culture. Each caller hands that builder
 * to the inherited Download as a factory, which returns the body as a Stream instead of a
 * deserialized object.
 */
using System.Globalization;

namespace LordaLin.Imms.Client;

public sealed class WorkFormAttributeResource : RestResource
{
    internal WorkFormAttributeResource(ImmsClient client) : base(client)
    {
    }

    /// <summary>
    ///  GET: [org]/WorkFormAttribute/{id}/content -> file
    /// </summary>
    public HttpRequestMessage NewFileContentRequest(long id)
    {
        // id 5 resolves to WorkFormAttribute/5/content; the thumbnail builder differs only in its
        // last segment.
        Uri uri = new Uri(Client.BaseUri, $"WorkFormAttribute/{id.ToString(CultureInfo.InvariantCulture)}/content");

        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/WorkFormAttribute/{id}/content -> file
    /// </summary>
    public Task<HttpResult<Stream>> FileContent(long id, CancellationToken ct = default)
    {
        return Download(() => NewFileContentRequest(id), ct);
    }

    /// <summary>
    ///  GET: [org]/WorkFormAttribute/{id}/thumbnail -> file
    /// </summary>
    public HttpRequestMessage NewFileThumbnailRequest(long id)
    {
        Uri uri = new Uri(Client.BaseUri, $"WorkFormAttribute/{id.ToString(CultureInfo.InvariantCulture)}/thumbnail");

        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/WorkFormAttribute/{id}/thumbnail -> file
    /// </summary>
    public Task<HttpResult<Stream>> FileThumbnail(long id, CancellationToken ct = default)
    {
        return Download(() => NewFileThumbnailRequest(id), ct);
    }
}
