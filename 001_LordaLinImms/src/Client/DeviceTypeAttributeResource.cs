/*
 * Serves device type attributes in two forms. AllEntities returns the attribute records as a
 * deserialized list through Call. FileContent and FileThumbnail stream the file stored for one
 * attribute through Download. Each of the two file requests puts the attribute id in the path and
 * differs only in its last segment.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Globalization;

namespace LordaLin.Imms.Client;

public sealed class DeviceTypeAttributeResource : RestResource
{
    internal DeviceTypeAttributeResource(ImmsClient client) : base(client)
    {
    }

    #region AllEntities

    public HttpRequestMessage NewAllEntitiesRequest()
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceTypeAttribute");
        return new HttpRequestMessage(HttpMethod.Get, requestUri);
    }

    public async Task<HttpResult<MobileListResult<DeviceTypeAttribute_DTO>>> AllEntities(CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeviceTypeAttribute_DTO>>(() => NewAllEntitiesRequest(), ct);
    }
    #endregion

    #region FileContent

    /// <summary>
    /// The id must belong to an attribute that has a stored file. The content segment selects the
    /// file itself.
    /// </summary>
    public HttpRequestMessage NewFileContentRequest(long id)
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceTypeAttribute/{id}/content".ToString(CultureInfo.InvariantCulture));
        return new HttpRequestMessage(HttpMethod.Get, requestUri);
    }

    /// <summary>
    /// Goes through Download, so the caller gets the response Stream rather than a parsed object.
    /// </summary>
    public async Task<HttpResult<Stream>> FileContent(long id, CancellationToken ct = default)
    {
        return await Download(() => NewFileContentRequest(id), ct);
    }
    #endregion

    #region FileThumbnail

    /// <summary>
    /// Same path as the file content request except for the final thumbnail segment. For example,
    /// id 12 gives DeviceTypeAttribute/12/thumbnail.
    /// </summary>
    public HttpRequestMessage NewFileThumbnailRequest(long id)
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceTypeAttribute/{id}/thumbnail".ToString(CultureInfo.InvariantCulture));
        return new HttpRequestMessage(HttpMethod.Get, requestUri);
    }

    public async Task<HttpResult<Stream>> FileThumbnail(long id, CancellationToken ct = default)
    {
        return await Download(() => NewFileThumbnailRequest(id), ct);
    }
    #endregion
}
