/*
 * Fetches all priorities with a parameterless GET on Priority. AllEntities passes a factory for
 * that request to Call and gets back a MobileListResult of Priority_DTO.
 */
namespace LordaLin.Imms.Client;

public sealed class PriorityResource : RestResource
{
  internal PriorityResource(ImmsClient client) : base(client)
  {
  }

  public HttpRequestMessage NewAllEntitiesRequest()
  {
    var uri = new Uri(Client.BaseUri, $"Priority");

    return new HttpRequestMessage(HttpMethod.Get, uri);
  }

  public Task<HttpResult<MobileListResult<Priority_DTO>>> AllEntities(CancellationToken ct = default)
  {
    return Call<MobileListResult<Priority_DTO>>(() =>
    {
      return NewAllEntitiesRequest();
    }, ct);
  }
}
