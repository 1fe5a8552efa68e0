/*
 * Fetches all field-behavior rows with a GET on SRCategoryStateFieldBehavior. The factory lambda
 * goes to Call, and the result is a MobileListResult of SRCategoryStateFieldBehavior_DTO.
 */
namespace LordaLin.Imms.Client;

public sealed class SRCategoryStateFieldBehaviorResource : RestResource
{
  internal SRCategoryStateFieldBehaviorResource(ImmsClient client) : base(client)
  {
  }

  public HttpRequestMessage NewAllEntitiesRequest()
  {
    var uri = new Uri(Client.BaseUri, $"SRCategoryStateFieldBehavior");

    return new HttpRequestMessage(HttpMethod.Get, uri);
  }

  public Task<HttpResult<MobileListResult<SRCategoryStateFieldBehavior_DTO>>> AllEntities(CancellationToken ct = default)
  {
    return Call<MobileListResult<SRCategoryStateFieldBehavior_DTO>>(() =>
    {
      return NewAllEntitiesRequest();
    }, ct);
  }
}
