/*
 * Queries category and device-type links with a GET whose two id sets go in the query string. The
 * reply is a list of SRCategoryDeviceType_DTO.
 */
namespace LordaLin.Imms.Client;

public sealed class SRCategoryDeviceTypeResource : RestResource
{
  internal SRCategoryDeviceTypeResource(ImmsClient client) : base(client)
  {
  }

  public HttpRequestMessage NewAllEntitiesRequest(ISet<long> deviceTypeId, ISet<long> categoryId)
  {
    var uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"SRCategoryDeviceType"));

    var queryBuilder = new HttpQueryBuilder();

    // Both sets are always passed to the builder under the same names as the parameters; how null
    // or empty sets are encoded is left to HttpQueryBuilder.
    queryBuilder.Add("deviceTypeId", deviceTypeId);
    queryBuilder.Add("categoryId", categoryId);

    uriBuilder.Query = queryBuilder.ToString();

    return new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri);
  }

  public Task<HttpResult<MobileListResult<SRCategoryDeviceType_DTO>>> AllEntities(ISet<long> deviceTypeId, ISet<long> categoryId, CancellationToken ct = default)
  {
    return Call<MobileListResult<SRCategoryDeviceType_DTO>>(() =>
    {
      return NewAllEntitiesRequest(deviceTypeId, categoryId);
    }, ct);
  }
}
