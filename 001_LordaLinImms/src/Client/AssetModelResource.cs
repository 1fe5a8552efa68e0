/*
 * Reads asset models: a typed list of all models through Call, plus the bytes of a model's
 * attached file or its thumbnail through Download, which yields a Stream instead of a parsed body.
 * Both file routes take the model id and the file id in the path.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

#nullable enable

public sealed class AssetModelResource : RestResource
{
    internal AssetModelResource(ImmsClient client) : base(client) { }

    public HttpRequestMessage NewAllEntitiesRequest()
    {
        Uri uri = new Uri(Client.BaseUri, $"AssetModel");
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    public Task<HttpResult<MobileListResult<AssetModel_MDTO>>> AllEntities(CancellationToken ct = default) =>
        Call<MobileListResult<AssetModel_MDTO>>(
            () => NewAllEntitiesRequest(), ct);


    public HttpRequestMessage NewFileContentRequest(long id, long fileId)
    {
        // Both ids go into the path; for id 7 and fileId 12 the route is
        // AssetModel/7/File/12/content.
        Uri uri = new Uri(Client.BaseUri, FormattableString.Invariant($"AssetModel/{id}/File/{fileId}/content"));
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    public Task<HttpResult<Stream>> FileContent(long id, long fileId, CancellationToken ct = default) =>
        Download(
            () => NewFileContentRequest(id, fileId), ct);


    public HttpRequestMessage NewFileThumbnailRequest(long id, long fileId)
    {
        // Same path as the content request except for the final thumbnail segment.
        Uri uri = new Uri(Client.BaseUri, FormattableString.Invariant($"AssetModel/{id}/File/{fileId}/thumbnail"));
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    public Task<HttpResult<Stream>> FileThumbnail(long id, long fileId, CancellationToken ct = default) =>
        Download(
            () => NewFileThumbnailRequest(id, fileId), ct);
}
