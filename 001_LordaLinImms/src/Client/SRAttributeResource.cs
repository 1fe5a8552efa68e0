/*
 * Fetches all SR attributes with a parameterless GET on SRAttribute. AllEntities passes a factory
 * for it to Call, which yields a MobileListResult of SRAttribute_DTO.
 */
namespace LordaLin.Imms.Client;

public sealed class SRAttributeResource : RestResource
{
  internal SRAttributeResource(ImmsClient client) : base(client)
  {
  }

  public HttpRequestMessage NewAllEntitiesRequest()
  {
    var uri = new Uri(Client.BaseUri, $"SRAttribute");

    return new HttpRequestMessage(HttpMethod.Get, uri);
  }

  public Task<HttpResult<MobileListResult<SRAttribute_DTO>>> AllEntities(CancellationToken ct = default)
  {
    return Call<MobileListResult<SRAttribute_DTO>>(() =>
    {
      return NewAllEntitiesRequest();
    }, ct);
  }
}
