namespace LordaLin.Imms.Client;

public sealed class SRUpdateResource : RestResource
{
    internal SRUpdateResource(ImmsClient client) : base(client)
    {
    }

    /// <summary>
    ///  GET: [org]/SRUpdate -> MobileListResult_of_ImmsEntityUpdateImmsEntityUpdate
    /// </summary>
    public HttpRequestMessage NewEntitiesRequest(ISet<long>? contractId, ISet<long>? srId, ISet<long>? categoryId, long? updatedAfter, ISet<string>? metadataLastModified, bool skipDependencies)
    {
        // Every filter is optional except skipDependencies, which is always added to the query.
        UriBuilder uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"SRUpdate"));
        HttpQueryBuilder queryBuilder = new HttpQueryBuilder();
        queryBuilder.Add("contractId", contractId);
        queryBuilder.Add("srId", srId);
        queryBuilder.Add("categoryId", categoryId);
        // Passed as a number, so the caller must give the timestamp in whatever unit and epoch the
        // service expects.
        queryBuilder.Add("updatedAfter", updatedAfter);
        queryBuilder.Add("metadataLastModified", metadataLastModified);
        queryBuilder.Add("skipDependencies", skipDependencies);
        // Setting Query overwrites any query string already on the resolved URI.
        uriBuilder.Query = queryBuilder.ToString();

        Uri uri = uriBuilder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/SRUpdate -> MobileListResult_of_ImmsEntityUpdateImmsEntityUpdate
    /// </summary>
    public Task<HttpResult<MobileListResult<ImmsEntityUpdate_DTO>>> Entities(ISet<long>? contractId, ISet<long>? srId, ISet<long>? categoryId, long? updatedAfter, ISet<string>? metadataLastModified, bool skipDependencies, CancellationToken ct = default)
    {
        // Arguments are captured by the lambda, so sets changed before Call builds the request go
        // out in their changed state.
        return Call<MobileListResult<ImmsEntityUpdate_DTO>>(() => NewEntitiesRequest(contractId, srId, categoryId, updatedAfter, metadataLastModified, skipDependencies), ct);
    }
}
