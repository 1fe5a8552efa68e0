/*
 * Groups the client's User endpoints: listing and fetching users; reading a user's activities,
 * assets, production cells, SRs, unavailable schedule blocks and work tickets by id; and posting
 * user updates, the current geolocation and open-work queries for SRs and WTs. Each endpoint is a
 * pair. A New…Request method resolves a path under the client's base address and fills any query
 * through HttpQueryBuilder or content through NewJsonContent. A caller then hands that method to
 * the inherited Call or CallVoid as a factory. The class keeps no state of its own beyond the
 * client given to the constructor.
 */
using System.Globalization;

namespace LordaLin.Imms.Client;

public sealed class UserResource : RestResource
{
    /// <summary>
    /// The constructor is internal, so only code in the same assembly can create an instance,
    /// passing the ImmsClient whose BaseUri every path here is resolved against.
    /// </summary>
    internal UserResource(ImmsClient client) : base(client)
    {
    }

    /// <summary>
    ///  GET: [org]/User -> MobileListResult_of_User_MDTO
    /// </summary>
    public HttpRequestMessage NewAllEntitiesRequest()
    {
        // The relative path resolves by standard Uri rules: a base path ending in /org/ gives
        // /org/User, whereas without the trailing slash the segment org itself would be replaced
        // by User.
        Uri uri = new Uri(Client.BaseUri, $"User");

        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/User -> MobileListResult_of_User_MDTO
    /// </summary>
    public Task<HttpResult<MobileListResult<User_MDTO>>> AllEntities(CancellationToken ct = default)
    {
        // HttpClient refuses to send the same HttpRequestMessage twice, and passing a lambda
        // instead of a message lets Call obtain a new message whenever it invokes the factory.
        return Call<MobileListResult<User_MDTO>>(() => NewAllEntitiesRequest(), ct);
    }

    /// <summary>
    ///  GET: [org]/User/{id} -> MobileListResult_of_User_MDTO
    /// </summary>
    public HttpRequestMessage NewEntityByIdRequest(long id)
    {
        // Formatting id with the invariant culture keeps the segment to plain digits and an ASCII
        // minus sign whatever the thread culture is; id 42 gives User/42.
        Uri uri = new Uri(Client.BaseUri, $"User/{id.ToString(CultureInfo.InvariantCulture)}");

        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/User/{id} -> MobileListResult_of_User_MDTO
    /// </summary>
    public Task<HttpResult<MobileListResult<User_MDTO>>> EntityById(long id, CancellationToken ct = default)
    {
        // The by-id lookup is typed as the same list result as AllEntities rather than as a single
        // User_MDTO.
        return Call<MobileListResult<User_MDTO>>(() => NewEntityByIdRequest(id), ct);
    }

    /// <summary>
    ///  GET: [org]/User/{id}/Activity -> MobileListResult_of_Activity_DTO
    /// </summary>
    public HttpRequestMessage NewActivitiesRequest(long id, long? startDate = null, long? dateEnd = null, ISet<long>? contractId = null, ISet<string>? metadataLastModified = null, bool skipDependencies = true, bool associatedReferenceOnly = false, long? updatedAfter = null, bool useSrAssignee = false)
    {
        // This overload is chosen when the fourth argument is a contract-id set or is absent;
        // Activities(id) alone reaches it, because the userRelated overload has no optional
        // parameters.
        UriBuilder uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"User/{id.ToString(CultureInfo.InvariantCulture)}/Activity"));
        HttpQueryBuilder queryBuilder = new HttpQueryBuilder();
        // The parameter startDate is sent under the key dateStart, the same key that the
        // userRelated and work-ticket requests use.
        queryBuilder.Add("dateStart", startDate);
        queryBuilder.Add("dateEnd", dateEnd);
        queryBuilder.Add("contractId", contractId);
        queryBuilder.Add("metadataLastModified", metadataLastModified);
        queryBuilder.Add("skipDependencies", skipDependencies);
        queryBuilder.Add("associatedReferenceOnly", associatedReferenceOnly);
        uriBuilder.Query = queryBuilder.ToString();

        Uri uri = uriBuilder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/User/{id}/Activity -> MobileListResult_of_Activity_DTO
    /// </summary>
    public Task<HttpResult<MobileListResult<Activity_DTO>>> Activities(long id, long? startDate = null, long? dateEnd = null, ISet<long>? contractId = null, ISet<string>? metadataLastModified = null, bool skipDependencies = true, bool associatedReferenceOnly = false, CancellationToken ct = default, long? updatedAfter = null, bool useSrAssignee = false)
    {
        // ct is the eighth parameter here and has no counterpart in NewActivitiesRequest, so
        // positional callers pass the token before updatedAfter and useSrAssignee, and those two
        // are forwarded by name.
        return Call<MobileListResult<Activity_DTO>>(() => NewActivitiesRequest(id, startDate, dateEnd, contractId, metadataLastModified, skipDependencies, associatedReferenceOnly, updatedAfter: updatedAfter, useSrAssignee: useSrAssignee), ct);
    }

    /// <summary>
    ///  GET: [org]/User/{id}/Activity/userRelated -> MobileListResult_of_Activity_DTO
    /// </summary>
    public HttpRequestMessage NewActivitiesRequest(long id, long? dateStart, long? dateEnd, bool includeCreatedBy, bool includeAllUserHasAccessTo, ISet<string>? metadataLastModified, bool skipDependencies)
    {
        // The userRelated variant appends a fixed segment after the id, so id 7 gives
        // User/7/Activity/userRelated. It sends includeCreatedBy and includeAllUserHasAccessTo in
        // place of the contract filter.
        UriBuilder uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"User/{id.ToString(CultureInfo.InvariantCulture)}/Activity/userRelated"));
        HttpQueryBuilder queryBuilder = new HttpQueryBuilder();
        queryBuilder.Add("dateStart", dateStart);
        queryBuilder.Add("dateEnd", dateEnd);
        queryBuilder.Add("includeCreatedBy", includeCreatedBy);
        queryBuilder.Add("includeAllUserHasAccessTo", includeAllUserHasAccessTo);
        queryBuilder.Add("metadataLastModified", metadataLastModified);
        queryBuilder.Add("skipDependencies", skipDependencies);
        uriBuilder.Query = queryBuilder.ToString();

        Uri uri = uriBuilder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/User/{id}/Activity/userRelated -> MobileListResult_of_Activity_DTO
    /// </summary>
    public Task<HttpResult<MobileListResult<Activity_DTO>>> Activities(long id, long? dateStart, long? dateEnd, bool includeCreatedBy, bool includeAllUserHasAccessTo, ISet<string>? metadataLastModified, bool skipDependencies, CancellationToken ct = default)
    {
        // All seven filter arguments are required here, which keeps calls with fewer arguments
        // resolving to the plain Activity overload.
        return Call<MobileListResult<Activity_DTO>>(() => NewActivitiesRequest(id, dateStart, dateEnd, includeCreatedBy, includeAllUserHasAccessTo, metadataLastModified, skipDependencies), ct);
    }

    /// <summary>
    ///  GET: [org]/User/{id}/Asset -> MobileListResult_of_MobileAsset
    /// </summary>
    public HttpRequestMessage NewAssetsRequest(long id, ISet<string>? metadataLastModified = null, bool skipDependencies = true, string? status = null)
    {
        // The path carries the id before the Asset segment, so id 7 gives User/7/Asset;
        // metadataLastModified and skipDependencies go into the query.
        UriBuilder uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"User/{id.ToString(CultureInfo.InvariantCulture)}/Asset"));
        HttpQueryBuilder queryBuilder = new HttpQueryBuilder();
        queryBuilder.Add("metadataLastModified", metadataLastModified);
        queryBuilder.Add("skipDependencies", skipDependencies);
        uriBuilder.Query = queryBuilder.ToString();

        Uri uri = uriBuilder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/User/{id}/Asset -> MobileListResult_of_MobileAsset
    /// </summary>
    public Task<HttpResult<MobileListResult<Asset_MDTO>>> Assets(long id, ISet<string>? metadataLastModified = null, bool skipDependencies = true, CancellationToken ct = default, string? status = null)
    {
        return Call<MobileListResult<Asset_MDTO>>(() => NewAssetsRequest(id, metadataLastModified, skipDependencies, status: status), ct);
    }

    /// <summary>
    ///  GET: [org]/User/{id}/ProductionCell -> MobileListResult_of_ProductionCellPerson_DTO
    /// </summary>
    public HttpRequestMessage NewProductionCellsRequest(long id)
    {
        // Production cells take no query, so a plain Uri is enough and no UriBuilder is needed.
        Uri uri = new Uri(Client.BaseUri, $"User/{id.ToString(CultureInfo.InvariantCulture)}/ProductionCell");

        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/User/{id}/ProductionCell -> MobileListResult_of_ProductionCellPerson_DTO
    /// </summary>
    public Task<HttpResult<MobileListResult<ProductionCellPerson_DTO>>> ProductionCells(long id, CancellationToken ct = default)
    {
        return Call<MobileListResult<ProductionCellPerson_DTO>>(() => NewProductionCellsRequest(id), ct);
    }

    /// <summary>
    ///  GET: [org]/User/{id}/SR -> MobileListResult_of_MobileServiceRequest
    /// </summary>
    public HttpRequestMessage NewServiceRequestsRequest(long id, bool @new = false, bool related = false, bool useSchedulingWindow = false, bool useRecurrenceSchedulingWindow = false, ISet<string>? metadataLastModified = null, long? updatedAfter = null, ISet<string>? associatedReferenceObject = null, bool referenceOnly = false, bool skipDependencies = true, bool includeWT = false, bool includeCustomer = false, long? fromDate = null, long? toDate = null, bool dedupeIncompleteSrForAnonymized = false, bool useSrAssignee = false)
    {
        // @new escapes the C# keyword so the parameter can keep the wire name new, which is
        // written as the literal key below.
        UriBuilder uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"User/{id.ToString(CultureInfo.InvariantCulture)}/SR"));
        HttpQueryBuilder queryBuilder = new HttpQueryBuilder();
        // The flags go to HttpQueryBuilder as bools in a fixed order; editing a key string changes
        // what the server receives, whereas renaming a parameter does not.
        queryBuilder.Add("new", @new);
        queryBuilder.Add("related", related);
        queryBuilder.Add("useSchedulingWindow", useSchedulingWindow);
        queryBuilder.Add("useRecurrenceSchedulingWindow", useRecurrenceSchedulingWindow);
        queryBuilder.Add("metadataLastModified", metadataLastModified);
        queryBuilder.Add("updatedAfter", updatedAfter);
        // associatedReferenceObject is a set of strings, unlike the long id sets used by the other
        // requests in this class.
        queryBuilder.Add("associatedReferenceObject", associatedReferenceObject);
        queryBuilder.Add("referenceOnly", referenceOnly);
        queryBuilder.Add("skipDependencies", skipDependencies);
        uriBuilder.Query = queryBuilder.ToString();

        Uri uri = uriBuilder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/User/{id}/SR -> MobileListResult_of_MobileServiceRequest
    /// </summary>
    public Task<HttpResult<MobileListResult<SR_MDTO>>> ServiceRequests(long id, bool @new = false, bool related = false, bool useSchedulingWindow = false, bool useRecurrenceSchedulingWindow = false, ISet<string>? metadataLastModified = null, long? updatedAfter = null, ISet<string>? associatedReferenceObject = null, bool referenceOnly = false, bool skipDependencies = true, CancellationToken ct = default, bool includeWT = false, bool includeCustomer = false, long? fromDate = null, long? toDate = null, bool dedupeIncompleteSrForAnonymized = false, bool useSrAssignee = false)
    {
        // The options after ct are forwarded by name; positional callers supply ct as the eleventh
        // argument, after skipDependencies.
        return Call<MobileListResult<SR_MDTO>>(() => NewServiceRequestsRequest(id, @new, related, useSchedulingWindow, useRecurrenceSchedulingWindow, metadataLastModified, updatedAfter, associatedReferenceObject, referenceOnly, skipDependencies, includeWT: includeWT, includeCustomer: includeCustomer, fromDate: fromDate, toDate: toDate, dedupeIncompleteSrForAnonymized: dedupeIncompleteSrForAnonymized, useSrAssignee: useSrAssignee), ct);
    }

    /// <summary>
    ///  GET: [org]/User/{id}/UnavailableScheduleBlock -> MobileListResult_of_UnavailableScheduleBlock_MDTO
    /// </summary>
    public HttpRequestMessage NewUnavailableScheduleBlocksRequest(long UserId, long? dateStart = null, long? dateEnd = null, ISet<string>? metadataLastModified = null, bool skipDependencies = true, DateTime? UpdatedAfter = null, bool ReturnAllIds = false)
    {
        // The id parameter is named UserId here; id 9 resolves to User/9/UnavailableScheduleBlock.
        UriBuilder uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"User/{UserId.ToString(CultureInfo.InvariantCulture)}/UnavailableScheduleBlock"));
        HttpQueryBuilder queryBuilder = new HttpQueryBuilder();
        // Both bounds are passed as given, null included, and HttpQueryBuilder decides how an
        // absent bound appears in the query.
        queryBuilder.Add("dateStart", dateStart);
        queryBuilder.Add("dateEnd", dateEnd);
        queryBuilder.Add("metadataLastModified", metadataLastModified);
        queryBuilder.Add("skipDependencies", skipDependencies);
        uriBuilder.Query = queryBuilder.ToString();

        Uri uri = uriBuilder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/User/{UserId}/UnavailableScheduleBlock -> MobileListResult_of_UnavailableScheduleBlock_MDTO
    /// </summary>
    public Task<HttpResult<MobileListResult<UnavailableScheduleBlock_DTO>>> UnavailableScheduleBlocks(long UserId, long? dateStart = null, long? dateEnd = null, ISet<string>? metadataLastModified = null, bool skipDependencies = true, CancellationToken ct = default, DateTime? UpdatedAfter = null, bool ReturnAllIds = false)
    {
        // ct is the sixth parameter here, so positional callers pass it before UpdatedAfter and
        // ReturnAllIds, which are forwarded by name.
        return Call<MobileListResult<UnavailableScheduleBlock_DTO>>(() => NewUnavailableScheduleBlocksRequest(UserId, dateStart, dateEnd, metadataLastModified, skipDependencies, UpdatedAfter: UpdatedAfter, ReturnAllIds: ReturnAllIds), ct);
    }

    /// <summary>
    ///  GET: [org]/User/{id}/WT -> MobileListResult_of_MobileWorkTicket
    /// </summary>
    public HttpRequestMessage NewWorkTicketsRequest(long id, long? startDate = null, long? endDate = null, ISet<string>? metadataLastModified = null, long? updatedAfter = null, bool skipDependencies = true, long? locationId = null, bool includeUnassigned = false)
    {
        // The caller-facing startDate and endDate are sent as dateStart and dateEnd, matching the
        // keys of the activity requests.
        UriBuilder uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"User/{id.ToString(CultureInfo.InvariantCulture)}/WT"));
        HttpQueryBuilder queryBuilder = new HttpQueryBuilder();
        queryBuilder.Add("dateStart", startDate);
        queryBuilder.Add("dateEnd", endDate);
        queryBuilder.Add("metadataLastModified", metadataLastModified);
        queryBuilder.Add("updatedAfter", updatedAfter);
        queryBuilder.Add("skipDependencies", skipDependencies);
        uriBuilder.Query = queryBuilder.ToString();

        Uri uri = uriBuilder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/User/{id}/WT -> MobileListResult_of_MobileWorkTicket
    /// </summary>
    public Task<HttpResult<MobileListResult<WT_MDTO>>> WorkTickets(long id, long? startDate = null, long? endDate = null, ISet<string>? metadataLastModified = null, long? updatedAfter = null, bool skipDependencies = true, CancellationToken ct = default, long? locationId = null, bool includeUnassigned = false)
    {
        // locationId and includeUnassigned follow ct in this signature and are forwarded by name.
        return Call<MobileListResult<WT_MDTO>>(() => NewWorkTicketsRequest(id, startDate, endDate, metadataLastModified, updatedAfter, skipDependencies, locationId: locationId, includeUnassigned: includeUnassigned), ct);
    }

    /// <summary>
    ///  POST: [org]/User -> void
    /// </summary>
    public HttpRequestMessage NewUpdateRequest(IList<User_DTO>? body)
    {
        // Update posts to the same User path that AllEntities reads with GET; the HTTP method, not
        // the path, selects the operation.
        Uri uri = new Uri(Client.BaseUri, $"User");

        return new HttpRequestMessage(HttpMethod.Post, uri) { Content = NewJsonContent(body) };
    }

    /// <summary>
    ///  POST: [org]/User -> void
    /// </summary>
    public Task<HttpResult<string>> Update(IList<User_DTO>? body, CancellationToken ct = default)
    {
        // The result is typed HttpResult<string> rather than a DTO list, and CallVoid is used in
        // place of Call.
        return CallVoid(() => NewUpdateRequest(body), ct);
    }

    /// <summary>
    ///  POST: [org]/User/CurrentGeolocation -> MobileListResult_of_User_MDTO
    /// </summary>
    public HttpRequestMessage NewUpdateGeolocationRequest(UserCurrentGeolocationUpdate? body)
    {
        // The geolocation update is a POST whose content comes from NewJsonContent(body) and whose
        // reply is read as a User_MDTO list.
        Uri uri = new Uri(Client.BaseUri, $"User/CurrentGeolocation");

        return new HttpRequestMessage(HttpMethod.Post, uri) { Content = NewJsonContent(body) };
    }

    /// <summary>
    ///  POST: [org]/User/CurrentGeolocation -> MobileListResult_of_User_MDTO
    /// </summary>
    public Task<HttpResult<MobileListResult<User_MDTO>>> UpdateGeolocation(UserCurrentGeolocationUpdate? body, CancellationToken ct = default)
    {
        return Call<MobileListResult<User_MDTO>>(() => NewUpdateGeolocationRequest(body), ct);
    }

    /// <summary>
    ///  POST: [org]/User/SR/openWork -> MobileListResult_of_MobileOpenServiceRequest
    ///  Get SRs for `Open Work` in one call for the current user.
    /// </summary>
    public HttpRequestMessage NewServiceRequestsOpenWorkRequest(SROpenWorkConfig? body)
    {
        // The open-work requests carry their filters in the body, here an SROpenWorkConfig,
        // instead of the query string, and the path has no user id.
        Uri uri = new Uri(Client.BaseUri, $"User/SR/openWork");

        return new HttpRequestMessage(HttpMethod.Post, uri) { Content = NewJsonContent(body) };
    }

    /// <summary>
    ///  POST: [org]/User/SR/openWork -> MobileListResult_of_MobileOpenServiceRequest
    ///  Get SRs for `Open Work` in one call for the current user.
    /// </summary>
    public Task<HttpResult<MobileListResult<SR_MDTO>>> ServiceRequestsOpenWork(SROpenWorkConfig? body, CancellationToken ct = default)
    {
        // The reply is read as an SR_MDTO list, the same element type that ServiceRequests
        // returns.
        return Call<MobileListResult<SR_MDTO>>(() => NewServiceRequestsOpenWorkRequest(body), ct);
    }

    /// <summary>
    ///  POST: [org]/User/WT/openWork -> MobileListResult_of_MobileOpenWT
    ///  Get WTs for `Open Work` in one call for the current user
    /// </summary>
    public HttpRequestMessage NewWorkTicketsOpenWorkRequest(WTOpenWorkConfig? body)
    {
        // The WT counterpart of the SR open-work request has the same shape, with a
        // WTOpenWorkConfig body and the User/WT/openWork path.
        Uri uri = new Uri(Client.BaseUri, $"User/WT/openWork");

        return new HttpRequestMessage(HttpMethod.Post, uri) { Content = NewJsonContent(body) };
    }

    /// <summary>
    ///  POST: [org]/User/WT/openWork -> MobileListResult_of_MobileOpenWT
    ///  Get WTs for `Open Work` in one call for the current user
    /// </summary>
    public Task<HttpResult<MobileListResult<WT_MDTO>>> WorkTicketsOpenWork(WTOpenWorkConfig? body, CancellationToken ct = default)
    {
        // The reply is typed as a WT_MDTO list, the same element type that WorkTickets returns.
        return Call<MobileListResult<WT_MDTO>>(() => NewWorkTicketsOpenWorkRequest(body), ct);
    }
}
