/*
 * Fetches all SR categories with a parameterless GET on SRCategory. AllEntities gives the request
 * factory to Call and returns a list of SRCategory_DTO.
 */
namespace LordaLin.Imms.Client;

public sealed class SRCategoryResource : RestResource
{
  internal SRCategoryResource(ImmsClient client) : base(client)
  {
  }

  public HttpRequestMessage NewAllEntitiesRequest()
  {
    var uri = new Uri(Client.BaseUri, $"SRCategory");

    return new HttpRequestMessage(HttpMethod.Get, uri);
  }

  public Task<HttpResult<MobileListResult<SRCategory_DTO>>> AllEntities(CancellationToken ct = default)
  {
    return Call<MobileListResult<SRCategory_DTO>>(() =>
    {
      return NewAllEntitiesRequest();
    }, ct);
  }
}
