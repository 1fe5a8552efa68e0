/*
 * Wraps the service's SR endpoints as typed HTTP calls. Each endpoint has a public New...Request
 * builder that joins Client.BaseUri, a fixed route and either query parameters or a JSON body into
 * an HttpRequestMessage. A matching async method hands that builder to the base class's Call or
 * Download. Read endpoints use GET, while create, edit and action endpoints use POST with a body
 * made by NewJsonContent. The only state is the client passed to the constructor, so a caller can
 * also use a builder alone to get an unsent request.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using System.Collections.Generic;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Every endpoint follows the same pair pattern, so a new one is added by copying a builder and
    /// its wrapper and changing the route, the query keys and the result type.
    /// </summary>
    public sealed class SRResource : RestResource
    {
        /// <summary>
        /// Being internal, only code in this assembly can create the resource; the client given
        /// here reaches the base class and is read back through Client.BaseUri by every builder.
        /// </summary>
        internal SRResource(ImmsClient client) : base(client) {}

        // --- entities -----------------------------------------------------------------

        public HttpRequestMessage NewEntitiesRequest(ISet<long> contractId, ISet<long> stateId, long? updatedAfter, string externalNumber, ISet<string> metadataLastModified, bool skipDependencies)
        {
            // The relative route is resolved against BaseUri by standard System.Uri rules, so a
            // base path ending in "/api/" yields "/api/SR" while "/api" without the trailing slash
            // would have its last segment replaced, giving "/SR".
            var b = new UriBuilder(new Uri(Client.BaseUri, $"SR"));
            // Each parameter is passed to the query builder under its wire name in this order; how
            // null, empty sets or booleans are rendered is decided by HttpQueryBuilder, not here.
            var q = new HttpQueryBuilder();
            q.Add("contractId", contractId);
            q.Add("stateId", stateId);
            q.Add("updatedAfter", updatedAfter);
            q.Add("externalNumber", externalNumber);
            q.Add("metadataLastModified", metadataLastModified);
            q.Add("skipDependencies", skipDependencies);
            // The assembled query replaces whatever query the base URI held, and the final Uri is
            // read only after all parameters have been added.
            b.Query = q.ToString();
            var uri = b.Uri;
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

        /// <summary>
        /// The request is passed as a lambda, so the message is only built when the base class
        /// invokes it; the cancellation token goes to the base class unchanged.
        /// </summary>
        public Task<HttpResult<MobileListResult<SR_MDTO>>> Entities(ISet<long> contractId, ISet<long> stateId, long? updatedAfter, string externalNumber, ISet<string> metadataLastModified, bool skipDependencies, CancellationToken ct = default)
            => Call<MobileListResult<SR_MDTO>>(() => NewEntitiesRequest(contractId, stateId, updatedAfter, externalNumber, metadataLastModified, skipDependencies), ct);

        // --- other ---------------------------------------------------------------------

        public HttpRequestMessage NewZippedWorkFormDataRequest(ISet<long> id)
        {
            // Reuses the FormTask/WorkFormData route without an SR id in the path; the ids to
            // include travel as the repeated "id" query parameter instead.
            var b = new UriBuilder(new Uri(Client.BaseUri, $"SR/FormTask/WorkFormData"));
            var q = new HttpQueryBuilder();
            q.Add("id", id);
            b.Query = q.ToString();
            var uri = b.Uri;
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

        /// <summary>
        /// Goes through Download rather than Call, so the result is the raw response Stream, not a
        /// parsed list.
        /// </summary>
        public Task<HttpResult<Stream>> ZippedWorkFormData(ISet<long> id, CancellationToken ct = default)
            => Download(() => NewZippedWorkFormDataRequest(id), ct);
        // --- allEntities --------------------------------------------------------------

        public HttpRequestMessage NewAllEntitiesRequest(ISet<long> contractId = null, ISet<long> caseSyncIds = null, ISet<long> categoryIds = null, long? updatedAfter = null, ISet<string> metadataLastModified = null, bool skipDependencies = true, bool includeExtendedInfo = false, bool includeCitations = false)
        {
            // Targets "SR/all"; the parameter names differ from the wire keys, so caseSyncIds is
            // sent as "srId" and categoryIds as "categoryId", while contractId keeps its name.
            var b = new UriBuilder(new Uri(Client.BaseUri, $"SR/all"));
            var q = new HttpQueryBuilder();
            q.Add("contractId", contractId);
            q.Add("srId", caseSyncIds);
            q.Add("categoryId", categoryIds);
            q.Add("updatedAfter", updatedAfter);
            q.Add("metadataLastModified", metadataLastModified);
            // skipDependencies defaults to true in both the builder and the wrapper, so callers
            // that omit it get the same value on the wire.
            q.Add("skipDependencies", skipDependencies);
            b.Query = q.ToString();
            var uri = b.Uri;
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

        /// <summary>
        /// The cancellation token sits before includeExtendedInfo and includeCitations, so those
        /// two must be given by name or after a token; the wrapper forwards them to the builder by
        /// name.
        /// </summary>
        public Task<HttpResult<MobileListResult<SR_MDTO>>> AllEntities(ISet<long> contractId = null, ISet<long> caseSyncIds = null, ISet<long> categoryIds = null, long? updatedAfter = null, ISet<string> metadataLastModified = null, bool skipDependencies = true, CancellationToken ct = default, bool includeExtendedInfo = false, bool includeCitations = false)
            => Call<MobileListResult<SR_MDTO>>(() => NewAllEntitiesRequest(contractId, caseSyncIds, categoryIds, updatedAfter, metadataLastModified, skipDependencies, includeExtendedInfo: includeExtendedInfo, includeCitations: includeCitations), ct);

        // --- contractWorkPerformed -----------------------------------------------------

        public HttpRequestMessage NewContractWorkPerformedRequest(int resolveInLastDays, ISet<string> metadataLastModified, long? updatedAfter, bool skipDependencies)
        {
            // resolveInLastDays is a non-nullable int here, so a value is always passed to the
            // query builder, for example 30 for a thirty-day window.
            var b = new UriBuilder(new Uri(Client.BaseUri, $"SR/contractworkperformed"));
            var q = new HttpQueryBuilder();
            q.Add("resolveInLastDays", resolveInLastDays);
            q.Add("metadataLastModified", metadataLastModified);
            q.Add("updatedAfter", updatedAfter);
            q.Add("skipDependencies", skipDependencies);
            b.Query = q.ToString();
            var uri = b.Uri;
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

        /// <summary>
        /// Unlike the SR list endpoints, this one expects contracts, so the result type is
        /// MobileListResult&lt;Contract_DTO&gt;.
        /// </summary>
        public Task<HttpResult<MobileListResult<Contract_DTO>>> ContractWorkPerformed(int resolveInLastDays, ISet<string> metadataLastModified, long? updatedAfter, bool skipDependencies, CancellationToken ct = default)
            => Call<MobileListResult<Contract_DTO>>(() => NewContractWorkPerformedRequest(resolveInLastDays, metadataLastModified, updatedAfter, skipDependencies), ct);

        // --- contractWorkPerformedIds --------------------------------------------------

        public HttpRequestMessage NewContractWorkPerformedIdsRequest(int? resolveInLastDays = null, long? updatedAfter = null, long? disciplineId = null)
        {
            // Only resolveInLastDays and updatedAfter are added to the query; both are nullable
            // and default to null when omitted.
            var b = new UriBuilder(new Uri(Client.BaseUri, $"SR/contractworkperformedIds"));
            var q = new HttpQueryBuilder();
            q.Add("resolveInLastDays", resolveInLastDays);
            q.Add("updatedAfter", updatedAfter);
            b.Query = q.ToString();
            var uri = b.Uri;
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

        /// <summary>
        /// Returns an IdListResult rather than full records, so callers get identifiers only and
        /// fetch details through the other endpoints.
        /// </summary>
        public Task<HttpResult<IdListResult>> ContractWorkPerformedIds(int? resolveInLastDays = null, long? updatedAfter = null, CancellationToken ct = default, long? disciplineId = null)
            => Call<IdListResult>(() => NewContractWorkPerformedIdsRequest(resolveInLastDays, updatedAfter, disciplineId: disciplineId), ct);

        // --- entities -----------------------------------------------------------------

        public HttpRequestMessage NewEntitiesRequest(long? deletedAfter)
        {
            // Shares the name Entities with the list endpoint above but targets "SR/deleted" and
            // yields DeletedSR_DTO; overload resolution picks this one when only deletedAfter and
            // a token are given.
            var b = new UriBuilder(new Uri(Client.BaseUri, $"SR/deleted"));
            var q = new HttpQueryBuilder();
            q.Add("deletedAfter", deletedAfter);
            b.Query = q.ToString();
            var uri = b.Uri;
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

        /// <summary>
        /// Compared with the six-parameter Entities, a call such as Entities(null) binds here
        /// because it is the only overload taking a single argument before the token.
        /// </summary>
        public Task<HttpResult<MobileListResult<DeletedSR_DTO>>> Entities(long? deletedAfter, CancellationToken ct = default)
            => Call<MobileListResult<DeletedSR_DTO>>(() => NewEntitiesRequest(deletedAfter), ct);

        // --- entityIds -----------------------------------------------------------------

        public HttpRequestMessage NewEntityIdsRequest(long? deletedAfter)
        {
            // The id-only counterpart of the deleted list: same deletedAfter filter, but the route
            // adds "entityIds" and the result is IdListResult.
            var b = new UriBuilder(new Uri(Client.BaseUri, $"SR/deleted/entityIds"));
            var q = new HttpQueryBuilder();
            q.Add("deletedAfter", deletedAfter);
            b.Query = q.ToString();
            var uri = b.Uri;
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

        public Task<HttpResult<IdListResult>> EntityIds(long? deletedAfter, CancellationToken ct = default)
            => Call<IdListResult>(() => NewEntityIdsRequest(deletedAfter), ct);

        // --- allEntityIds -------------------------------------------------------------

        public HttpRequestMessage NewAllEntityIdsRequest(ISet<long> contractId)
        {
            // Lists SR ids for the given contracts under "SR/ids"; contractId is the only query
            // parameter.
            var b = new UriBuilder(new Uri(Client.BaseUri, $"SR/ids"));
            var q = new HttpQueryBuilder();
            q.Add("contractId", contractId);
            b.Query = q.ToString();
            var uri = b.Uri;
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

        public Task<HttpResult<IdListResult>> AllEntityIds(ISet<long> contractId, CancellationToken ct = default)
            => Call<IdListResult>(() => NewAllEntityIdsRequest(contractId), ct);

        // --- problem ----------------------------------------------------------------

        public HttpRequestMessage NewProblemRequest(ISet<long> contractIds, ISet<string> metadataLastModified, long? updatedAfter, bool skipDependencies)
        {
            // Problem and Recent build the same query with identical keys (contractIds in plural,
            // unlike the "contractId" key used by Entities and AllEntities) and differ only in the
            // route segment.
            var b = new UriBuilder(new Uri(Client.BaseUri, $"SR/problem"));
            var q = new HttpQueryBuilder();
            q.Add("contractIds", contractIds);
            q.Add("metadataLastModified", metadataLastModified);
            q.Add("updatedAfter", updatedAfter);
            q.Add("skipDependencies", skipDependencies);
            b.Query = q.ToString();
            var uri = b.Uri;
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

        public Task<HttpResult<MobileListResult<SR_MDTO>>> Problem(ISet<long> contractIds, ISet<string> metadataLastModified, long? updatedAfter, bool skipDependencies, CancellationToken ct = default)
            => Call<MobileListResult<SR_MDTO>>(() => NewProblemRequest(contractIds, metadataLastModified, updatedAfter, skipDependencies), ct);

        // --- recent ------------------------------------------------------------------

        public HttpRequestMessage NewRecentRequest(ISet<long> contractIds, ISet<string> metadataLastModified, long? updatedAfter, bool skipDependencies)
        {
            // Same query shape as the problem request above; only the route "SR/recent" differs.
            var b = new UriBuilder(new Uri(Client.BaseUri, $"SR/recent"));
            var q = new HttpQueryBuilder();
            q.Add("contractIds", contractIds);
            q.Add("metadataLastModified", metadataLastModified);
            q.Add("updatedAfter", updatedAfter);
            q.Add("skipDependencies", skipDependencies);
            b.Query = q.ToString();
            var uri = b.Uri;
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

        public Task<HttpResult<MobileListResult<SR_MDTO>>> Recent(ISet<long> contractIds, ISet<string> metadataLastModified, long? updatedAfter, bool skipDependencies, CancellationToken ct = default)
            => Call<MobileListResult<SR_MDTO>>(() => NewRecentRequest(contractIds, metadataLastModified, updatedAfter, skipDependencies), ct);

        // --- search ------------------------------------------------------------------

        public HttpRequestMessage NewSearchRequest(string searchParams, int offset, int limit, ISet<string> metadataLastModified, bool skipDependencies)
        {
            // offset and limit are plain ints and are always passed to the query builder; for
            // example offset 40 with limit 20 asks the server for the third page of twenty.
            var b = new UriBuilder(new Uri(Client.BaseUri, $"SR/search"));
            var q = new HttpQueryBuilder();
            q.Add("searchParams", searchParams);
            q.Add("offset", offset);
            q.Add("limit", limit);
            q.Add("metadataLastModified", metadataLastModified);
            q.Add("skipDependencies", skipDependencies);
            b.Query = q.ToString();
            var uri = b.Uri;
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

        public Task<HttpResult<MobileListResult<SR_MDTO>>> Search(string searchParams, int offset, int limit, ISet<string> metadataLastModified, bool skipDependencies, CancellationToken ct = default)
            => Call<MobileListResult<SR_MDTO>>(() => NewSearchRequest(searchParams, offset, limit, metadataLastModified, skipDependencies), ct);

        // --- entityById ---------------------------------------------------------------

        public HttpRequestMessage NewEntityByIdRequest(long id, ISet<string> metadataLastModified = null, bool skipDependencies = true, bool updateSyncTimestamp = false)
        {
            // FormattableString.Invariant formats the id with the invariant culture, so a value
            // such as 42 becomes the path "SR/42" whatever the current thread culture is.
            var b = new UriBuilder(new Uri(Client.BaseUri, FormattableString.Invariant($"SR/{id}")));
            var q = new HttpQueryBuilder();
            q.Add("metadataLastModified", metadataLastModified);
            q.Add("skipDependencies", skipDependencies);
            b.Query = q.ToString();
            var uri = b.Uri;
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

        /// <summary>
        /// GET on "SR/{id}" returns a one-item-style MobileListResult of SR_MDTO; the same path
        /// with POST is used by Edit below, so the HTTP method alone tells a read from an edit.
        /// </summary>
        public Task<HttpResult<MobileListResult<SR_MDTO>>> EntityById(long id, ISet<string> metadataLastModified = null, bool skipDependencies = true, CancellationToken ct = default, bool updateSyncTimestamp = false)
            => Call<MobileListResult<SR_MDTO>>(() => NewEntityByIdRequest(id, metadataLastModified, skipDependencies, updateSyncTimestamp: updateSyncTimestamp), ct);

        // --- deviceForSR ----------------------------------------------------------------

        public HttpRequestMessage NewDeviceForSRRequest(long id, ISet<string> metadataLastModified = null, bool skipDependencies = true, bool updateSyncTimestamp = false)
        {
            // Same query keys as the by-id request, but the "Device" sub-route makes the server
            // return Device_MDTO records for that SR.
            var b = new UriBuilder(new Uri(Client.BaseUri, FormattableString.Invariant($"SR/{id}/Device")));
            var q = new HttpQueryBuilder();
            q.Add("metadataLastModified", metadataLastModified);
            q.Add("skipDependencies", skipDependencies);
            b.Query = q.ToString();
            var uri = b.Uri;
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

        public Task<HttpResult<MobileListResult<Device_MDTO>>> DeviceForSR(long id, ISet<string> metadataLastModified = null, bool skipDependencies = true, CancellationToken ct = default, bool updateSyncTimestamp = false)
            => Call<MobileListResult<Device_MDTO>>(() => NewDeviceForSRRequest(id, metadataLastModified, skipDependencies, updateSyncTimestamp: updateSyncTimestamp), ct);

        // --- fileContent ------------------------------------------------------------

        public HttpRequestMessage NewFileContentRequest(long id, long fileId)
        {
            // No query is needed, so the Uri is built directly without a UriBuilder; both ids go
            // into the path through the invariant formatter.
            var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"SR/{id}/File/{fileId}/content"));
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

        /// <summary>
        /// This overload fetches a file attached directly to the SR; the three-id overload further
        /// down fetches a file attached to one of its updates.
        /// </summary>
        public Task<HttpResult<Stream>> FileContent(long id, long fileId, CancellationToken ct = default)
            => Download(() => NewFileContentRequest(id, fileId), ct);

        // --- fileThumbnail ----------------------------------------------------------

        public HttpRequestMessage NewFileThumbnailRequest(long id, long fileId)
        {
            // Mirrors the file content route with "thumbnail" as the last segment, so the same id
            // pair selects either the full file or its preview.
            var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"SR/{id}/File/{fileId}/thumbnail"));
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

        public Task<HttpResult<Stream>> FileThumbnail(long id, long fileId, CancellationToken ct = default)
            => Download(() => NewFileThumbnailRequest(id, fileId), ct);

        // --- content ------------------------------------------------------------------

        public HttpRequestMessage NewContentRequest(long id, long formTaskId, long formDataId)
        {
            // Three nested ids select one work-form data item: for SR 7, form task 3 and data 11
            // the path is "SR/7/FormTask/3/WorkFormData/11/content".
            var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"SR/{id}/FormTask/{formTaskId}/WorkFormData/{formDataId}/content"));
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

        public Task<HttpResult<Stream>> Content(long id, long formTaskId, long formDataId, CancellationToken ct = default)
            => Download(() => NewContentRequest(id, formTaskId, formDataId), ct);

        // --- fileContent ------------------------------------------------------------

        public HttpRequestMessage NewFileContentRequest(long id, long updateId, long updateFileId)
        {
            // The extra updateId moves the file lookup under "Update/{updateId}", distinguishing
            // update files from files attached to the SR itself.
            var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"SR/{id}/Update/{updateId}/File/{updateFileId}/content"));
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

        public Task<HttpResult<Stream>> FileContent(long id, long updateId, long updateFileId, CancellationToken ct = default)
            => Download(() => NewFileContentRequest(id, updateId, updateFileId), ct);

        // --- fileThumbnail ----------------------------------------------------------

        public HttpRequestMessage NewFileThumbnailRequest(long id, long updateId, long updateFileId)
        {
            var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"SR/{id}/Update/{updateId}/File/{updateFileId}/thumbnail"));
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

        public Task<HttpResult<Stream>> FileThumbnail(long id, long updateId, long updateFileId, CancellationToken ct = default)
            => Download(() => NewFileThumbnailRequest(id, updateId, updateFileId), ct);

        // --- entityExport ----------------------------------------------------------------

        public HttpRequestMessage NewEntityExportRequest(long id, long? templateId)
        {
            // templateId is nullable and is handed to the query builder either way; the exported
            // document comes back as a Stream through Download.
            var b = new UriBuilder(new Uri(Client.BaseUri, FormattableString.Invariant($"SR/{id}/export")));
            var q = new HttpQueryBuilder();
            q.Add("templateId", templateId);
            b.Query = q.ToString();
            var uri = b.Uri;
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

        public Task<HttpResult<Stream>> EntityExport(long id, long? templateId, CancellationToken ct = default)
            => Download(() => NewEntityExportRequest(id, templateId), ct);

        // --- create --------------------------------------------------------------------

        public HttpRequestMessage NewCreateRequest(SRCreate body)
        {
            // Create posts to the bare "SR" collection route, the same route the GET list uses;
            // the body is serialized by the base class's NewJsonContent.
            var uri = new Uri(Client.BaseUri, $"SR");
            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

        public Task<HttpResult<MobileListResult<SR_MDTO>>> Create(SRCreate body, CancellationToken ct = default)
            => Call<MobileListResult<SR_MDTO>>(() => NewCreateRequest(body), ct);

        // --- createPowerDBIssue --------------------------------------------------------

        public HttpRequestMessage NewCreatePowerDBIssueRequest(IList<SRForPowerDBDeficiency_MDTO> body)
        {
            // Takes a list of deficiency records as one JSON body, so several issues are submitted
            // in a single POST.
            var uri = new Uri(Client.BaseUri, $"SR/PowerDB/createIssue");
            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

        public Task<HttpResult<MobileListResult<SR_MDTO>>> CreatePowerDBIssue(IList<SRForPowerDBDeficiency_MDTO> body, CancellationToken ct = default)
            => Call<MobileListResult<SR_MDTO>>(() => NewCreatePowerDBIssueRequest(body), ct);

        // --- contractsdevices ----------------------------------------------------------

        public HttpRequestMessage NewContractsDevicesRequest(SRForContractsAndDevicesGetList body)
        {
            // Uses POST with a JSON body even though it returns a list, so contract and device
            // selections go in the body rather than in the query string.
            var uri = new Uri(Client.BaseUri, $"SR/contractsdevices");
            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

        public Task<HttpResult<MobileListResult<SR_MDTO>>> ContractsDevices(SRForContractsAndDevicesGetList body, CancellationToken ct = default)
            => Call<MobileListResult<SR_MDTO>>(() => NewContractsDevicesRequest(body), ct);

        // --- refresh ------------------------------------------------------------------

        public HttpRequestMessage NewRefreshRequest(SRsGet body)
        {
            // Like the contracts-and-devices request, this read goes out as a POST whose body, an
            // SRsGet, carries the selection.
            var uri = new Uri(Client.BaseUri, $"SR/refresh");
            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

        public Task<HttpResult<MobileListResult<SR_MDTO>>> Refresh(SRsGet body, CancellationToken ct = default)
            => Call<MobileListResult<SR_MDTO>>(() => NewRefreshRequest(body), ct);

        // --- edit ---------------------------------------------------------------------

        public HttpRequestMessage NewEditRequest(long id, SREdit body)
        {
            // Same path as the by-id GET above; sending POST with an SREdit body turns it into an
            // edit.
            var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"SR/{id}"));
            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

        public Task<HttpResult<MobileListResult<SR_MDTO>>> Edit(long id, SREdit body, CancellationToken ct = default)
            => Call<MobileListResult<SR_MDTO>>(() => NewEditRequest(id, body), ct);

        // --- createFormTask -------------------------------------------------------------

        public HttpRequestMessage NewCreateFormTaskRequest(long id, SRFormTaskCreate body)
        {
            // Posting to the FormTask collection of an SR creates a task there; the result is
            // typed as form tasks, not SRs.
            var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"SR/{id}/FormTask"));
            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

        public Task<HttpResult<MobileListResult<SRFormTask_DTO>>> CreateFormTask(long id, SRFormTaskCreate body, CancellationToken ct = default)
            => Call<MobileListResult<SRFormTask_DTO>>(() => NewCreateFormTaskRequest(id, body), ct);

        // --- resetFormTask ---------------------------------------------------------------

        public HttpRequestMessage NewResetFormTaskRequest(long id, long formTaskId, SRFormTaskReset body)
        {
            // The formTaskId in the path selects the task to reset and the body carries the reset
            // details.
            var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"SR/{id}/FormTask/{formTaskId}/reset"));
            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

        public Task<HttpResult<MobileListResult<SRFormTask_DTO>>> ResetFormTask(long id, long formTaskId, SRFormTaskReset body, CancellationToken ct = default)
            => Call<MobileListResult<SRFormTask_DTO>>(() => NewResetFormTaskRequest(id, formTaskId, body), ct);

        // --- updateFormTask --------------------------------------------------------------

        public HttpRequestMessage NewUpdateFormTaskRequest(long id, long formTaskId, SRFormTaskSubmitPDF body)
        {
            // UpdateFormTask is overloaded on the body type: an SRFormTaskSubmitPDF body is posted
            // to "submit/PDF", and the native body to "submit/native".
            var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"SR/{id}/FormTask/{formTaskId}/submit/PDF"));
            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

        public Task<HttpResult<MobileListResult<SRFormTask_DTO>>> UpdateFormTask(long id, long formTaskId, SRFormTaskSubmitPDF body, CancellationToken ct = default)
            => Call<MobileListResult<SRFormTask_DTO>>(() => NewUpdateFormTaskRequest(id, formTaskId, body), ct);

        /// <summary>
        /// Passing an SRFormTaskSubmitNative lets overload resolution pick this builder, which
        /// posts to "SR/{id}/FormTask/{formTaskId}/submit/native".
        /// </summary>
        public HttpRequestMessage NewUpdateFormTaskRequest(long id, long formTaskId, SRFormTaskSubmitNative body)
        {
            var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"SR/{id}/FormTask/{formTaskId}/submit/native"));
            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

        public Task<HttpResult<MobileListResult<SRFormTask_DTO>>> UpdateFormTask(long id, long formTaskId, SRFormTaskSubmitNative body, CancellationToken ct = default)
            => Call<MobileListResult<SRFormTask_DTO>>(() => NewUpdateFormTaskRequest(id, formTaskId, body), ct);

        // --- editFile -------------------------------------------------------------------

        public HttpRequestMessage NewEditFileRequest(long id, long updateId, long updateFileId, SRUpdateFileEdit body)
        {
            // Shares its path with the update-file content route minus the "content" suffix; POST
            // with a body edits the file's record, not its bytes.
            var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"SR/{id}/Update/{updateId}/File/{updateFileId}"));
            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

        public Task<HttpResult<MobileListResult<UpdateFile_DTO>>> EditFile(long id, long updateId, long updateFileId, SRUpdateFileEdit body, CancellationToken ct = default)
            => Call<MobileListResult<UpdateFile_DTO>>(() => NewEditFileRequest(id, updateId, updateFileId, body), ct);

        // --- editMaterialUsage ---------------------------------------------------------

        public HttpRequestMessage NewEditMaterialUsageRequest(long id, long updateId, long materialUsageId, SRMaterialUsageEdit body)
        {
            // Material and miscellaneous usage edits follow the same SR, Update and item-id
            // nesting and differ only in the collection segment and body type.
            var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"SR/{id}/Update/{updateId}/MaterialUsage/{materialUsageId}"));
            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

        public Task<HttpResult<MobileListResult<MaterialUsage_DTO>>> EditMaterialUsage(long id, long updateId, long materialUsageId, SRMaterialUsageEdit body, CancellationToken ct = default)
            => Call<MobileListResult<MaterialUsage_DTO>>(() => NewEditMaterialUsageRequest(id, updateId, materialUsageId, body), ct);

        // --- editMiscellaneousUsage ---------------------------------------------------------

        public HttpRequestMessage NewEditMiscellaneousUsageRequest(long id, long updateId, long miscellaneousUsageId, SRMiscellaneousUsageEdit body)
        {
            var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"SR/{id}/Update/{updateId}/MiscellaneousUsage/{miscellaneousUsageId}"));
            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

        public Task<HttpResult<MobileListResult<MiscellaneousUsage_DTO>>> EditMiscellaneousUsage(long id, long updateId, long miscellaneousUsageId, SRMiscellaneousUsageEdit body, CancellationToken ct = default)
            => Call<MobileListResult<MiscellaneousUsage_DTO>>(() => NewEditMiscellaneousUsageRequest(id, updateId, miscellaneousUsageId, body), ct);

        // --- comment ------------------------------------------------------------------

        public HttpRequestMessage NewCommentRequest(long id, SRUpdate body)
        {
            // Comment and Update both take an SRUpdate body and differ only in the final route
            // segment, "comment" versus "update".
            var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"SR/{id}/comment"));
            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

        public Task<HttpResult<MobileListResult<SR_MDTO>>> Comment(long id, SRUpdate body, CancellationToken ct = default)
            => Call<MobileListResult<SR_MDTO>>(() => NewCommentRequest(id, body), ct);

        // --- transit ------------------------------------------------------------------

        public HttpRequestMessage NewTransitRequest(long id, SRTransit body)
        {
            // The transit action gets its own route and body type, SRTransit, and returns the SR
            // list like the other SR actions.
            var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"SR/{id}/transit"));
            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

        public Task<HttpResult<MobileListResult<SR_MDTO>>> Transit(long id, SRTransit body, CancellationToken ct = default)
            => Call<MobileListResult<SR_MDTO>>(() => NewTransitRequest(id, body), ct);

        // --- update ------------------------------------------------------------------

        public HttpRequestMessage NewUpdateRequest(long id, SRUpdate body)
        {
            var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"SR/{id}/update"));
            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

        /// <summary>
        /// The last wrapper follows the same pattern: it builds a POST to "SR/{id}/update" inside a
        /// lambda and hands it to Call with the SR list result type.
        /// </summary>
        public Task<HttpResult<MobileListResult<SR_MDTO>>> Update(long id, SRUpdate body, CancellationToken ct = default)
            => Call<MobileListResult<SR_MDTO>>(() => NewUpdateRequest(id, body), ct);
    }
}
