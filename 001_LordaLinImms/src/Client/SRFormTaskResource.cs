/*
 * Lists SR form tasks with a GET on SRFormTask filtered by query parameters. The public Entities
 * method hands its builder to Call and returns a MobileListResult of SRFormTask_DTO.
 */
namespace LordaLin.Imms.Client;

public sealed class SRFormTaskResource : RestResource
{
  internal SRFormTaskResource(ImmsClient client) : base(client)
  {
  }

  public HttpRequestMessage NewEntitiesRequest(ISet<long> contractIds = null, ISet<long> srId = null, long? updatedAfter = null, ISet<string> metadataLastModified = null, bool skipDependencies = true, bool? showAllAvailable = null, ISet<string>? serviceRequestOrigins = null, bool sortForMobile = false)
  {
    var uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"SRFormTask"));

    var queryBuilder = new HttpQueryBuilder();

    // The contractIds argument is sent under the singular key contractId, so the wire name differs
    // from the parameter name.
    queryBuilder.Add("contractId", contractIds);
    queryBuilder.Add("srId", srId);
    queryBuilder.Add("updatedAfter", updatedAfter);
    queryBuilder.Add("metadataLastModified", metadataLastModified);
    queryBuilder.Add("skipDependencies", skipDependencies);

    uriBuilder.Query = queryBuilder.ToString();

    return new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri);
  }

  /// <summary>
  /// ct sits in the middle of the optional parameters, so any argument after it must be given by
  /// name or with ct; the lambda forwards the later ones by name.
  /// </summary>
  public Task<HttpResult<MobileListResult<SRFormTask_DTO>>> Entities(ISet<long> contractIds = null, ISet<long> srId = null, long? updatedAfter = null, ISet<string> metadataLastModified = null, bool skipDependencies = true, CancellationToken ct = default, bool? showAllAvailable = null, ISet<string>? serviceRequestOrigins = null, bool sortForMobile = false)
  {
    return Call<MobileListResult<SRFormTask_DTO>>(() =>
    {
      return NewEntitiesRequest(contractIds, srId, updatedAfter, metadataLastModified, skipDependencies, showAllAvailable: showAllAvailable, serviceRequestOrigins: serviceRequestOrigins, sortForMobile: sortForMobile);
    }, ct);
  }
}
