/*
 * Requests SRUpdate entries, optionally narrowed by contract, SR and category ids, a change time
 * and metadata stamps. NewEntitiesRequest folds the filters into the query string, and Entities
 * hands that builder to the inherited Call as a factory. Every parameter is optional, and
 * skipDependencies defaults to true.
 */
namespace LordaLin.Imms.Client;

public sealed class SRUpdateResource : RestResource
{
    internal SRUpdateResource(ImmsClient client) : base(client)
    {
    }

    /// <summary>
    ///  GET: [org]/SRUpdate -> MobileListResult_of_ImmsEntityUpdateImmsEntityUpdate
    /// </summary>
    public HttpRequestMessage NewEntitiesRequest(ISet<long>? contractId = null, ISet<long>? caseSyncIds = null, ISet<long>? categoryIds = null, long? updatedAfter = null, ISet<string>? metadataLastModified = null, bool skipDependencies = true, bool includeCitations = false)
    {
        UriBuilder uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"SRUpdate"));
        HttpQueryBuilder queryBuilder = new HttpQueryBuilder();
        queryBuilder.Add("contractId", contractId);
        // The key strings, not the parameter names, define the request: caseSyncIds is sent as
        // srId and categoryIds as categoryId, so renaming a parameter leaves the request
        // unchanged.
        queryBuilder.Add("srId", caseSyncIds);
        queryBuilder.Add("categoryId", categoryIds);
        queryBuilder.Add("updatedAfter", updatedAfter);
        queryBuilder.Add("metadataLastModified", metadataLastModified);
        queryBuilder.Add("skipDependencies", skipDependencies);
        uriBuilder.Query = queryBuilder.ToString();

        Uri uri = uriBuilder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/SRUpdate -> MobileListResult_of_ImmsEntityUpdateImmsEntityUpdate
    /// </summary>
    public Task<HttpResult<MobileListResult<ImmsEntityUpdate_DTO>>> Entities(ISet<long>? contractId = null, ISet<long>? caseSyncIds = null, ISet<long>? categoryIds = null, long? updatedAfter = null, ISet<string>? metadataLastModified = null, bool skipDependencies = true, CancellationToken ct = default, bool includeCitations = false)
    {
        // ct comes before includeCitations in this signature, so positional callers of Entities
        // pass the token seventh and includeCitations last.
        return Call<MobileListResult<ImmsEntityUpdate_DTO>>(() => NewEntitiesRequest(contractId, caseSyncIds, categoryIds, updatedAfter, metadataLastModified, skipDependencies, includeCitations: includeCitations), ct);
    }
}
