namespace LordaLin.Imms.Client;

public sealed class SRFormTaskSetTemplateResource : RestResource
{
  internal SRFormTaskSetTemplateResource(ImmsClient client) : base(client)
  {
  }

  /// <summary>
  /// Fetches every set template with a parameterless GET on SRFormTaskSetTemplate. The factory
  /// lambda goes to Call, which yields a list of SRFormTaskSetTemplate_DTO.
  /// </summary>
  public HttpRequestMessage NewAllEntitiesRequest()
  {
    var uri = new Uri(Client.BaseUri, $"SRFormTaskSetTemplate");

    return new HttpRequestMessage(HttpMethod.Get, uri);
  }

  public Task<HttpResult<MobileListResult<SRFormTaskSetTemplate_DTO>>> AllEntities(CancellationToken ct = default)
  {
    return Call<MobileListResult<SRFormTaskSetTemplate_DTO>>(() =>
    {
      return NewAllEntitiesRequest();
    }, ct);
  }
}
