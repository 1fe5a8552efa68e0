/*
 * Fetches all printout templates with an unfiltered GET on PrintoutTemplate. NewAllEntitiesRequest
 * builds the message, and AllEntities hands a factory for it to Call, which returns a list of
 * ContractPrintoutTemplate_DTO.
 */
namespace LordaLin.Imms.Client;

public sealed class PrintoutTemplateResource : RestResource
{
  internal PrintoutTemplateResource(ImmsClient client) : base(client)
  {
  }

  public HttpRequestMessage NewAllEntitiesRequest()
  {
    var uri = new Uri(Client.BaseUri, $"PrintoutTemplate");

    return new HttpRequestMessage(HttpMethod.Get, uri);
  }

  public Task<HttpResult<MobileListResult<ContractPrintoutTemplate_DTO>>> AllEntities(CancellationToken ct = default)
  {
    return Call<MobileListResult<ContractPrintoutTemplate_DTO>>(() =>
    {
      return NewAllEntitiesRequest();
    }, ct);
  }
}
