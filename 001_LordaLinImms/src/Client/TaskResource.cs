/*
 * Reads tasks through two routes: a filtered GET on Task whose filters travel in the query string,
 * and a POST to Task/entities that carries a TaskGetAllList as its body alongside two query
 * values. Each route pairs a request builder with a method that hands the builder to the inherited
 * Call as a factory and yields an ImmsTask_DTO list. Both builders share the name
 * NewEntitiesRequest, and both callers share the name Entities.
 */
namespace LordaLin.Imms.Client;

public sealed class TaskResource : RestResource
{
    internal TaskResource(ImmsClient client) : base(client)
    {
    }

    /// <summary>
    ///  GET: [org]/Task -> MobileListResult_of_Task_DTO
    /// </summary>
    public HttpRequestMessage NewEntitiesRequest(ISet<long>? contractId = null, ISet<long>? srId = null, ISet<long>? deviceIds = null, long? updatedAfter = null, bool returnAllIds = false, ISet<string>? metadataLastModified = null, bool skipDependencies = true, ISet<long>? workCenterIds = null, ISet<long>? productionCellIds = null, long? taskTypeId = null, bool? incomplete = null)
    {
        // Every GET parameter is optional, so NewEntitiesRequest() with no arguments selects this
        // overload and builds the query from the defaults, for example skipDependencies true and
        // returnAllIds false.
        UriBuilder uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"Task"));
        HttpQueryBuilder queryBuilder = new HttpQueryBuilder();
        queryBuilder.Add("contractId", contractId);
        queryBuilder.Add("srId", srId);
        // deviceIds is sent under the singular key deviceId, while srId keeps its own name.
        queryBuilder.Add("deviceId", deviceIds);
        queryBuilder.Add("updatedAfter", updatedAfter);
        queryBuilder.Add("returnAllIds", returnAllIds);
        queryBuilder.Add("metadataLastModified", metadataLastModified);
        queryBuilder.Add("skipDependencies", skipDependencies);
        uriBuilder.Query = queryBuilder.ToString();

        Uri uri = uriBuilder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/Task -> MobileListResult_of_Task_DTO
    /// </summary>
    public Task<HttpResult<MobileListResult<ImmsTask_DTO>>> Entities(ISet<long>? contractId = null, ISet<long>? srId = null, ISet<long>? deviceIds = null, long? updatedAfter = null, bool returnAllIds = false, ISet<string>? metadataLastModified = null, bool skipDependencies = true, CancellationToken ct = default, ISet<long>? workCenterIds = null, ISet<long>? productionCellIds = null, long? taskTypeId = null, bool? incomplete = null)
    {
        // ct sits before the trailing filters in this signature, so positional callers pass the
        // token eighth, and the filters after it are forwarded to NewEntitiesRequest by name.
        return Call<MobileListResult<ImmsTask_DTO>>(() => NewEntitiesRequest(contractId, srId, deviceIds, updatedAfter, returnAllIds, metadataLastModified, skipDependencies, workCenterIds: workCenterIds, productionCellIds: productionCellIds, taskTypeId: taskTypeId, incomplete: incomplete), ct);
    }

    /// <summary>
    ///  POST: [org]/Task/entities -> MobileListResult_of_Task_DTO
    /// </summary>
    public HttpRequestMessage NewEntitiesRequest(ISet<string>? metadataLastModified, bool ReturnPartial, TaskGetAllList? body)
    {
        // This overload is told apart from the GET one by its bool second argument, which the
        // ISet<long>? parameter there cannot take; NewEntitiesRequest(null, false, body) therefore
        // lands here.
        UriBuilder uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"Task/entities"));
        HttpQueryBuilder queryBuilder = new HttpQueryBuilder();
        queryBuilder.Add("metadataLastModified", metadataLastModified);
        queryBuilder.Add("skipDependencies", ReturnPartial);
        uriBuilder.Query = queryBuilder.ToString();

        Uri uri = uriBuilder.Uri;
        return new HttpRequestMessage(HttpMethod.Post, uri) { Content = NewJsonContent(body) };
    }

    /// <summary>
    ///  POST: [org]/Task/entities -> MobileListResult_of_Task_DTO
    /// </summary>
    public Task<HttpResult<MobileListResult<ImmsTask_DTO>>> Entities(ISet<string>? metadataLastModified, bool ReturnPartial, TaskGetAllList? body, CancellationToken ct = default)
    {
        return Call<MobileListResult<ImmsTask_DTO>>(() => NewEntitiesRequest(metadataLastModified, ReturnPartial, body), ct);
    }
}
