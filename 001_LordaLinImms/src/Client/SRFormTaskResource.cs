namespace LordaLin.Imms.Client;

/// <summary>
/// Lists service request form tasks by contracts and service requests with change filters.
/// </summary>
public sealed class SRFormTaskResource : RestResource
{
  internal SRFormTaskResource(ImmsClient client) : base(client)
  {
  }

  /// <summary>
  /// updatedAfter and metadataLastModified allow incremental fetches; skipDependencies is always
  /// sent, true or false.
  /// </summary>
  public HttpRequestMessage NewEntitiesRequest(ISet<long> contractId, ISet<long> srId, long? updatedAfter, ISet<string> metadataLastModified, bool skipDependencies)
  {
    var uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"SRFormTask"));

    var queryBuilder = new HttpQueryBuilder();

    queryBuilder.Add("contractId", contractId);
    queryBuilder.Add("srId", srId);
    queryBuilder.Add("updatedAfter", updatedAfter);
    queryBuilder.Add("metadataLastModified", metadataLastModified);
    queryBuilder.Add("skipDependencies", skipDependencies);

    uriBuilder.Query = queryBuilder.ToString();

    return new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri);
  }

  public Task<HttpResult<MobileListResult<SRFormTask_DTO>>> Entities(ISet<long> contractId, ISet<long> srId, long? updatedAfter, ISet<string> metadataLastModified, bool skipDependencies, CancellationToken ct = default)
  {
    return Call<MobileListResult<SRFormTask_DTO>>(() =>
    {
      return NewEntitiesRequest(contractId, srId, updatedAfter, metadataLastModified, skipDependencies);
    }, ct);
  }
}
