/*
 * Fetches all form task templates with a parameterless GET on SRFormTaskTemplate. AllEntities
 * passes the request factory to Call and returns a list of SRFormTaskTemplate_VDTO.
 */
namespace LordaLin.Imms.Client;

public sealed class SRFormTaskTemplateResource : RestResource
{
  internal SRFormTaskTemplateResource(ImmsClient client) : base(client)
  {
  }

  public HttpRequestMessage NewAllEntitiesRequest()
  {
    var uri = new Uri(Client.BaseUri, $"SRFormTaskTemplate");

    return new HttpRequestMessage(HttpMethod.Get, uri);
  }

  public Task<HttpResult<MobileListResult<SRFormTaskTemplate_VDTO>>> AllEntities(CancellationToken ct = default
)
  {
    return Call<MobileListResult<SRFormTaskTemplate_VDTO>>(() =>
    {
      return NewAllEntitiesRequest();
    }, ct);
  }
}
