/*
 * Fetches a StaticDataResult for a chosen set of entity names, contract ids and a change time.
 * NewAllEntitiesRequest maps the three arguments to query keys of the same names, and AllEntities
 * defers to the inherited Call with that builder as a factory.
 */
namespace LordaLin.Imms.Client;

public sealed class StaticDataResource : RestResource
{
    internal StaticDataResource(ImmsClient client) : base(client)
    {
    }

    /// <summary>
    ///  GET: [org]/StaticData -> StaticDataResult
    /// </summary>
    public HttpRequestMessage NewAllEntitiesRequest(IList<string>? entity, ISet<long>? contractId, long? updatedAfter)
    {
        UriBuilder uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"StaticData"));
        HttpQueryBuilder queryBuilder = new HttpQueryBuilder();
        // entity is an IList rather than a set, so the caller's order and any repeated names reach
        // HttpQueryBuilder as given.
        queryBuilder.Add("entity", entity);
        queryBuilder.Add("contractId", contractId);
        queryBuilder.Add("updatedAfter", updatedAfter);
        uriBuilder.Query = queryBuilder.ToString();

        Uri uri = uriBuilder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/StaticData -> StaticDataResult
    /// </summary>
    public Task<HttpResult<StaticDataResult>> AllEntities(IList<string>? entity, ISet<long>? contractId, long? updatedAfter, CancellationToken ct = default)
    {
        return Call<StaticDataResult>(() => NewAllEntitiesRequest(entity, contractId, updatedAfter), ct);
    }
}
