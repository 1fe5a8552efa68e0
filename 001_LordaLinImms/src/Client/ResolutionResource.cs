/*
 * Fetches all resolutions with a parameterless GET on Resolution. AllEntities passes the request
 * factory to Call and returns a MobileListResult of Resolution_DTO.
 */
namespace LordaLin.Imms.Client;

public sealed class ResolutionResource : RestResource
{
  internal ResolutionResource(ImmsClient client) : base(client)
  {
  }

  public HttpRequestMessage NewAllEntitiesRequest()
  {
    var uri = new Uri(Client.BaseUri, $"Resolution");

    return new HttpRequestMessage(HttpMethod.Get, uri);
  }

  public Task<HttpResult<MobileListResult<Resolution_DTO>>> AllEntities(CancellationToken ct = default)
  {
    return Call<MobileListResult<Resolution_DTO>>(() =>
    {
      return NewAllEntitiesRequest();
    }, ct);
  }
}
