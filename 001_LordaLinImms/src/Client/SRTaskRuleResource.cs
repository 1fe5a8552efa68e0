/*
 * Builds and issues the filtered SRTaskRule GET. The three filters become query parameters on a
 * UriBuilder seeded with the resolved endpoint, and Entities passes the builder to the inherited
 * Call as a factory to get a typed list result.
 */
namespace LordaLin.Imms.Client;

public sealed class SRTaskRuleResource : RestResource
{
    internal SRTaskRuleResource(ImmsClient client) : base(client)
    {
    }

    /// <summary>
    ///  GET: [org]/SRTaskRule -> MobileListResult_of_SRTaskRule_DTO
    /// </summary>
    public HttpRequestMessage NewEntitiesRequest(ISet<long>? contractIds, ISet<string>? metadataLastModified, bool skipDependencies)
    {
        // UriBuilder is used so the whole query can be assigned after the path has been resolved
        // against BaseUri.
        UriBuilder uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"SRTaskRule"));
        HttpQueryBuilder queryBuilder = new HttpQueryBuilder();
        queryBuilder.Add("contractIds", contractIds);
        queryBuilder.Add("metadataLastModified", metadataLastModified);
        // The flag is passed as a bool on every call; how it is written into the query is left to
        // HttpQueryBuilder.
        queryBuilder.Add("skipDependencies", skipDependencies);
        uriBuilder.Query = queryBuilder.ToString();

        Uri uri = uriBuilder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/SRTaskRule -> MobileListResult_of_SRTaskRule_DTO
    /// </summary>
    public Task<HttpResult<MobileListResult<SRTaskRule_DTO>>> Entities(ISet<long>? contractIds, ISet<string>? metadataLastModified, bool skipDependencies, CancellationToken ct = default)
    {
        return Call<MobileListResult<SRTaskRule_DTO>>(() => NewEntitiesRequest(contractIds, metadataLastModified, skipDependencies), ct);
    }
}
