/*
 * Reads category attributes in two ways. A GET on SRCategoryAttribute returns typed
 * SRCategoryAttribute_MDTO records through Call. Per-id GETs return the stored file or its
 * thumbnail as a Stream through Download.
 */
using System.Globalization;

namespace LordaLin.Imms.Client;

public sealed class SRCategoryAttributeResource : RestResource
{
  internal SRCategoryAttributeResource(ImmsClient client) : base(client)
  {
  }

  public HttpRequestMessage NewAllEntitiesRequest()
  {
    var uri = new Uri(Client.BaseUri, $"SRCategoryAttribute");

    return new HttpRequestMessage(HttpMethod.Get, uri);
  }

  public Task<HttpResult<MobileListResult<SRCategoryAttribute_MDTO>>> AllEntities(CancellationToken ct = default)
  {
    return Call<MobileListResult<SRCategoryAttribute_MDTO>>(() =>
    {
      return NewAllEntitiesRequest();
    }, ct);
  }

  /// <summary>
  /// id 8 gives SRCategoryAttribute/8/content; the thumbnail builder differs only in its final
  /// segment.
  /// </summary>
  public HttpRequestMessage NewFileContentRequest(long id)
  {
    var uri = new Uri(Client.BaseUri, $"SRCategoryAttribute/{id}/content".ToString(CultureInfo.InvariantCulture));

    return new HttpRequestMessage(HttpMethod.Get, uri);
  }

  /// <summary>
  /// Download rather than Call, so the file arrives as a raw Stream.
  /// </summary>
  public Task<HttpResult<Stream>> FileContent(long id, CancellationToken ct = default)
  {
    return Download(() =>
    {
      return NewFileContentRequest(id);
    }, ct);
  }

  public HttpRequestMessage NewFileThumbnailRequest(long id)
  {
    var uri = new Uri(Client.BaseUri, $"SRCategoryAttribute/{id}/thumbnail".ToString(CultureInfo.InvariantCulture));

    return new HttpRequestMessage(HttpMethod.Get, uri);
  }

  public Task<HttpResult<Stream>> FileThumbnail(long id, CancellationToken ct = default)
  {
    return Download(() =>
    {
      return NewFileThumbnailRequest(id);
    }, ct);
  }
}
