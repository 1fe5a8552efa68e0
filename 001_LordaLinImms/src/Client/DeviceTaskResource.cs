/*
 * Wraps the server's device task routes as pairs of methods. A New…Request method builds an
 * HttpRequestMessage from its arguments, and an async method of the same name passes a lambda that
 * calls the builder, together with the cancellation token, to the inherited Call or Download. Ids
 * that select one record go into the path, filters and flags go into the query through
 * HttpQueryBuilder, and structured input goes into a JSON body through NewJsonContent. Data
 * requests use Call and return a MobileListResult of DTOs. File and form content requests use
 * Download and return a Stream.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace LordaLin.Imms.Client;

public sealed class DeviceTaskResource : RestResource
{
    internal DeviceTaskResource(ImmsClient client) : base(client)
    {
    }

    #region EntitiesForDevices

    /// <summary>
    /// Add is called once for each of the five arguments, in this order. These default values only
    /// reach callers that build the request directly, because EntitiesForDevices always passes all
    /// five explicitly.
    /// </summary>
    public HttpRequestMessage NewEntitiesForDevicesRequest(long? deviceId, bool includeChildren = false, bool immediateChildrenOnly = false, long? updatedAfter = null, bool skipDependencies = true)
    {
        HttpQueryBuilder queryBuilder = new();
        queryBuilder.Add("deviceId", deviceId);
        queryBuilder.Add("includeChildren", includeChildren);
        queryBuilder.Add("immediateChildrenOnly", immediateChildrenOnly);
        queryBuilder.Add("updatedAfter", updatedAfter);
        queryBuilder.Add("skipDependencies", skipDependencies);
        // Relative resolution follows the standard URI rules. With a base path of /api/, the route
        // becomes /api/DeviceTask. With a base path of /api and no trailing slash, the last
        // segment is replaced and the result is /DeviceTask.
        UriBuilder builder = new(new Uri(Client.BaseUri, $"DeviceTask"));
        // Assigning Query replaces any query the builder already held, so only the parameters
        // collected above are sent.
        builder.Query = queryBuilder.ToString();
        Uri requestUri = builder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, requestUri);
    }

    /// <summary>
    /// This method's defaults are separate from the builder's. A value a caller omits here is
    /// filled from this signature and then forwarded explicitly, so the two sets of defaults only
    /// agree while both signatures are kept in step.
    /// </summary>
    public async Task<HttpResult<MobileListResult<DeviceTask_DTO>>> EntitiesForDevices(long? deviceId, bool includeChildren = false, bool immediateChildrenOnly = false, long? updatedAfter = null, bool skipDependencies = true, CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeviceTask_DTO>>(() => NewEntitiesForDevicesRequest(deviceId, includeChildren, immediateChildrenOnly, updatedAfter, skipDependencies), ct);
    }
    #endregion

    #region SearchPowerDBTasks

    /// <summary>
    /// A GET to the PowerDB search route. It hands the whole contractIds list to a single Add call
    /// and passes the withoutForms flag next to it.
    /// </summary>
    public HttpRequestMessage NewSearchPowerDBTasksRequest(IList<long> contractIds, bool withoutForms)
    {
        HttpQueryBuilder queryBuilder = new();
        queryBuilder.Add("contractIds", contractIds);
        queryBuilder.Add("withoutForms", withoutForms);
        UriBuilder builder = new(new Uri(Client.BaseUri, $"DeviceTask/PowerDB/search"));
        builder.Query = queryBuilder.ToString();
        Uri requestUri = builder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, requestUri);
    }

    /// <summary>
    /// Returns the same DeviceTaskForPowerDB_MDTO element type that AssignPowerDBForm and
    /// CompletePowerDBTasks return, so results from all three can be handled by the same code.
    /// </summary>
    public async Task<HttpResult<MobileListResult<DeviceTaskForPowerDB_MDTO>>> SearchPowerDBTasks(IList<long> contractIds, bool withoutForms, CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeviceTaskForPowerDB_MDTO>>(() => NewSearchPowerDBTasksRequest(contractIds, withoutForms), ct);
    }
    #endregion

    #region SearchPowerDBTasksForDeletion

    /// <summary>
    /// Takes no arguments. The fixed route alone selects what the server returns.
    /// </summary>
    public HttpRequestMessage NewSearchPowerDBTasksForDeletionRequest()
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceTask/PowerDB/search/deleteResults");
        return new HttpRequestMessage(HttpMethod.Get, requestUri);
    }

    /// <summary>
    /// Yields PowerDBDeviceGuid_DTO entries, the same type that UpdateDeletedGuids returns.
    /// UpdateDeletedGuids takes a powerDBResultGuid together with a deletedSuccessfully flag.
    /// </summary>
    public async Task<HttpResult<MobileListResult<PowerDBDeviceGuid_DTO>>> SearchPowerDBTasksForDeletion(CancellationToken ct = default)
    {
        return await Call<MobileListResult<PowerDBDeviceGuid_DTO>>(() => NewSearchPowerDBTasksForDeletionRequest(), ct);
    }
    #endregion

    #region ZippedWorkFormData

    /// <summary>
    /// Because id is an ISet, each id reaches the query builder at most once. All ids go in under
    /// the single name id.
    /// </summary>
    public HttpRequestMessage NewZippedWorkFormDataRequest(ISet<long> id)
    {
        HttpQueryBuilder queryBuilder = new();
        queryBuilder.Add("id", id);
        UriBuilder builder = new(new Uri(Client.BaseUri, $"DeviceTask/WorkFormData"));
        builder.Query = queryBuilder.ToString();
        Uri requestUri = builder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, requestUri);
    }

    /// <summary>
    /// Uses Download instead of Call, so the result carries the raw response Stream rather than a
    /// deserialized list.
    /// </summary>
    public async Task<HttpResult<Stream>> ZippedWorkFormData(ISet<long> id, CancellationToken ct = default)
    {
        return await Download(() => NewZippedWorkFormDataRequest(id), ct);
    }
    #endregion

    #region Entities

    /// <summary>
    /// The route's deleted segment selects deleted task records. deletedAfter is nullable and is
    /// passed to the query builder as is.
    /// </summary>
    public HttpRequestMessage NewEntitiesRequest(long? deletedAfter)
    {
        HttpQueryBuilder queryBuilder = new();
        queryBuilder.Add("deletedAfter", deletedAfter);
        UriBuilder builder = new(new Uri(Client.BaseUri, $"DeviceTask/deleted"));
        builder.Query = queryBuilder.ToString();
        Uri requestUri = builder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, requestUri);
    }

    /// <summary>
    /// Returns DeletedDeviceTask_DTO items rather than the full DeviceTask_DTO that the other task
    /// queries return.
    /// </summary>
    public async Task<HttpResult<MobileListResult<DeletedDeviceTask_DTO>>> Entities(long? deletedAfter, CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeletedDeviceTask_DTO>>(() => NewEntitiesRequest(deletedAfter), ct);
    }
    #endregion

    #region Content

    /// <summary>
    /// Both ids are placed in the path: the task first, then the form data record within it. For
    /// example, task 7 and form data 3 give DeviceTask/7/WorkFormData/3/content.
    /// </summary>
    public HttpRequestMessage NewContentRequest(long deviceTaskId, long formDataId)
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceTask/{deviceTaskId}/WorkFormData/{formDataId}/content".ToString(CultureInfo.InvariantCulture));
        return new HttpRequestMessage(HttpMethod.Get, requestUri);
    }

    public async Task<HttpResult<Stream>> Content(long deviceTaskId, long formDataId, CancellationToken ct = default)
    {
        return await Download(() => NewContentRequest(deviceTaskId, formDataId), ct);
    }
    #endregion

    #region ImageContent

    /// <summary>
    /// Uses the same path shape as NewContentRequest but with a WorkFormImage segment, so the
    /// second id must be an image id, not a form data id.
    /// </summary>
    public HttpRequestMessage NewImageContentRequest(long deviceTaskId, long formImageId)
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceTask/{deviceTaskId}/WorkFormImage/{formImageId}/content".ToString(CultureInfo.InvariantCulture));
        return new HttpRequestMessage(HttpMethod.Get, requestUri);
    }

    public async Task<HttpResult<Stream>> ImageContent(long deviceTaskId, long formImageId, CancellationToken ct = default)
    {
        return await Download(() => NewImageContentRequest(deviceTaskId, formImageId), ct);
    }
    #endregion

    #region Create

    /// <summary>
    /// Uses the same DeviceTask route as NewEntitiesForDevicesRequest. Only the HTTP method
    /// differs, POST here with a JSON body versus GET with a query there.
    /// </summary>
    public HttpRequestMessage NewCreateRequest(DeviceTaskCreate body)
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceTask");
        return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = NewJsonContent(body) };
    }

    /// <summary>
    /// A single create body still yields a MobileListResult of DeviceTask_DTO, not a single DTO.
    /// </summary>
    public async Task<HttpResult<MobileListResult<DeviceTask_DTO>>> Create(DeviceTaskCreate body, CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeviceTask_DTO>>(() => NewCreateRequest(body), ct);
    }
    #endregion

    #region AssignPowerDBForm

    /// <summary>
    /// The ids travel in the query while body is serialized as a JSON string body, so the body is a
    /// quoted string, not raw text.
    /// </summary>
    public HttpRequestMessage NewAssignPowerDBFormRequest(long? id, long? fileId, string body)
    {
        HttpQueryBuilder queryBuilder = new();
        // Both ids are nullable and go to the query builder unchanged, as in the other query-based
        // requests.
        queryBuilder.Add("id", id);
        queryBuilder.Add("fileId", fileId);
        UriBuilder builder = new(new Uri(Client.BaseUri, $"DeviceTask/PowerDB/assignForm"));
        builder.Query = queryBuilder.ToString();
        Uri requestUri = builder.Uri;
        return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = NewJsonContent(body) };
    }

    public async Task<HttpResult<MobileListResult<DeviceTaskForPowerDB_MDTO>>> AssignPowerDBForm(long? id, long? fileId, string body, CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeviceTaskForPowerDB_MDTO>>(() => NewAssignPowerDBFormRequest(id, fileId, body), ct);
    }
    #endregion

    #region UpdateDeletedGuids

    /// <summary>
    /// The request is a POST without any Content. Both the guid and the success flag travel only in
    /// the query.
    /// </summary>
    public HttpRequestMessage NewUpdateDeletedGuidsRequest(string powerDBResultGuid, bool deletedSuccessfully)
    {
        HttpQueryBuilder queryBuilder = new();
        queryBuilder.Add("powerDBResultGuid", powerDBResultGuid);
        queryBuilder.Add("deletedSuccessfully", deletedSuccessfully);
        UriBuilder builder = new(new Uri(Client.BaseUri, $"DeviceTask/PowerDB/deleted/updateGuid"));
        builder.Query = queryBuilder.ToString();
        Uri requestUri = builder.Uri;
        return new HttpRequestMessage(HttpMethod.Post, requestUri);
    }

    public async Task<HttpResult<MobileListResult<PowerDBDeviceGuid_DTO>>> UpdateDeletedGuids(string powerDBResultGuid, bool deletedSuccessfully, CancellationToken ct = default)
    {
        return await Call<MobileListResult<PowerDBDeviceGuid_DTO>>(() => NewUpdateDeletedGuidsRequest(powerDBResultGuid, deletedSuccessfully), ct);
    }
    #endregion

    #region CompletePowerDBTasks

    /// <summary>
    /// Splits its input in two: contractIds and completeTasks go into the query, and the task list
    /// goes into the JSON body, so the server receives both parts in one POST.
    /// </summary>
    public HttpRequestMessage NewCompletePowerDBTasksRequest(IList<long> contractIds, bool completeTasks, IList<PowerDBTask_MDTO> body)
    {
        HttpQueryBuilder queryBuilder = new();
        queryBuilder.Add("contractIds", contractIds);
        queryBuilder.Add("completeTasks", completeTasks);
        UriBuilder builder = new(new Uri(Client.BaseUri, $"DeviceTask/PowerDB/update"));
        builder.Query = queryBuilder.ToString();
        Uri requestUri = builder.Uri;
        return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = NewJsonContent(body) };
    }

    public async Task<HttpResult<MobileListResult<DeviceTaskForPowerDB_MDTO>>> CompletePowerDBTasks(IList<long> contractIds, bool completeTasks, IList<PowerDBTask_MDTO> body, CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeviceTaskForPowerDB_MDTO>>(() => NewCompletePowerDBTasksRequest(contractIds, completeTasks, body), ct);
    }
    #endregion

    #region EditMaterialUsage

    /// <summary>
    /// Three ids form a nested path, task then update then material usage. For example, 5, 2 and 9
    /// give DeviceTask/5/Update/2/MaterialUsage/9. The edit itself is sent as a JSON body with
    /// POST.
    /// </summary>
    public HttpRequestMessage NewEditMaterialUsageRequest(long id, long updateId, long materialUsageId, DeviceTaskMaterialUsageEdit body)
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceTask/{id}/Update/{updateId}/MaterialUsage/{materialUsageId}".ToString(CultureInfo.InvariantCulture));
        return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = NewJsonContent(body) };
    }

    public async Task<HttpResult<MobileListResult<MaterialUsage_DTO>>> EditMaterialUsage(long id, long updateId, long materialUsageId, DeviceTaskMaterialUsageEdit body, CancellationToken ct = default)
    {
        return await Call<MobileListResult<MaterialUsage_DTO>>(() => NewEditMaterialUsageRequest(id, updateId, materialUsageId, body), ct);
    }
    #endregion

    #region EditMiscellaneousUsage

    /// <summary>
    /// Mirrors NewEditMaterialUsageRequest with a MiscellaneousUsage segment and its own edit body
    /// type, and yields MiscellaneousUsage_DTO instead of MaterialUsage_DTO.
    /// </summary>
    public HttpRequestMessage NewEditMiscellaneousUsageRequest(long id, long updateId, long miscellaneousUsageId, DeviceTaskMiscellaneousUsageEdit body)
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceTask/{id}/Update/{updateId}/MiscellaneousUsage/{miscellaneousUsageId}".ToString(CultureInfo.InvariantCulture));
        return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = NewJsonContent(body) };
    }

    public async Task<HttpResult<MobileListResult<MiscellaneousUsage_DTO>>> EditMiscellaneousUsage(long id, long updateId, long miscellaneousUsageId, DeviceTaskMiscellaneousUsageEdit body, CancellationToken ct = default)
    {
        return await Call<MobileListResult<MiscellaneousUsage_DTO>>(() => NewEditMiscellaneousUsageRequest(id, updateId, miscellaneousUsageId, body), ct);
    }
    #endregion

    #region Reset

    /// <summary>
    /// Reset is a POST with a body, not a DELETE, so the server gets the reset details in body.
    /// </summary>
    public HttpRequestMessage NewResetRequest(long id, DeviceTaskReset body)
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceTask/{id}/reset".ToString(CultureInfo.InvariantCulture));
        return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = NewJsonContent(body) };
    }

    /// <summary>
    /// Like Update and both Submit overloads, it returns the affected tasks as a MobileListResult
    /// of DeviceTask_DTO.
    /// </summary>
    public async Task<HttpResult<MobileListResult<DeviceTask_DTO>>> Reset(long id, DeviceTaskReset body, CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeviceTask_DTO>>(() => NewResetRequest(id, body), ct);
    }
    #endregion

    #region Update

    /// <summary>
    /// Posts a DeviceTaskUpdate body to the task's update route. The two Submit overloads extend
    /// this same path with a further segment.
    /// </summary>
    public HttpRequestMessage NewUpdateRequest(long id, DeviceTaskUpdate body)
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceTask/{id}/update".ToString(CultureInfo.InvariantCulture));
        return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = NewJsonContent(body) };
    }

    public async Task<HttpResult<MobileListResult<DeviceTask_DTO>>> Update(long id, DeviceTaskUpdate body, CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeviceTask_DTO>>(() => NewUpdateRequest(id, body), ct);
    }
    #endregion

    #region Submit

    /// <summary>
    /// This overload and the one below share a name. The compiler picks one by the body's static
    /// type, and that choice also picks the route: a DeviceTaskSubmitPDFForm goes to update/PDF.
    /// </summary>
    public HttpRequestMessage NewSubmitRequest(long id, DeviceTaskSubmitPDFForm body)
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceTask/{id}/update/PDF".ToString(CultureInfo.InvariantCulture));
        return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = NewJsonContent(body) };
    }

    public async Task<HttpResult<MobileListResult<DeviceTask_DTO>>> Submit(long id, DeviceTaskSubmitPDFForm body, CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeviceTask_DTO>>(() => NewSubmitRequest(id, body), ct);
    }
    #endregion

    #region Submit

    /// <summary>
    /// A DeviceTaskSubmitNativeForm body selects this overload and the update/native route.
    /// </summary>
    public HttpRequestMessage NewSubmitRequest(long id, DeviceTaskSubmitNativeForm body)
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceTask/{id}/update/native".ToString(CultureInfo.InvariantCulture));
        return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = NewJsonContent(body) };
    }

    public async Task<HttpResult<MobileListResult<DeviceTask_DTO>>> Submit(long id, DeviceTaskSubmitNativeForm body, CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeviceTask_DTO>>(() => NewSubmitRequest(id, body), ct);
    }
    #endregion
}
