/*
 * Fetches every problem cause with a parameterless GET on ProblemCause. AllEntities wraps the
 * request factory in Call, which yields a MobileListResult of ProblemCause_DTO.
 */
namespace LordaLin.Imms.Client;

public sealed class ProblemCauseResource : RestResource
{
  internal ProblemCauseResource(ImmsClient client) : base(client)
  {
  }

  public HttpRequestMessage NewAllEntitiesRequest()
  {
    var uri = new Uri(Client.BaseUri, $"ProblemCause");

    return new HttpRequestMessage(HttpMethod.Get, uri);
  }

  public Task<HttpResult<MobileListResult<ProblemCause_DTO>>> AllEntities(CancellationToken ct = default)
  {
    return Call<MobileListResult<ProblemCause_DTO>>(() =>
    {
      return NewAllEntitiesRequest();
    }, ct);
  }
}
