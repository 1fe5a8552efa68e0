#pragma warning disable CS1591, UF2910, UF9002, UF9003, UF9005, UF9006, UF9007, UF9008, UF9011, UF9012, UF9013, UF9014, UF9016, UF9017, UF9018, UF9019, UF9020, UF9021, UF9022, UF9023, UF9024, UF9025, UF9026, UF9027, UF9028, UF9029, UF9030, UF9031, UF9032, UF9033, UF9034, UF9035, UF9036

namespace LordaLin.Imms.Client;

using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Runtime.CompilerServices;

/// <summary>
/// Reads work tickets, their form data and files, and posts creates, edits, form task actions,
/// comments, transits and updates. Every POST here sends a JSON body and expects a MobileListResult
/// back.
/// </summary>
public sealed class WTResource : RestResource
{
	/// <summary>
	/// The constructor is internal, so code outside the assembly can't create the resource
	/// directly. The client passed in supplies BaseUri for every request below.
	/// </summary>
	internal WTResource(ImmsClient client) : base(client) { }

	//
	// GET WT
	//

	public HttpRequestMessage NewEntitiesRequest(ICollection<long>? contractIds = null, ISet<long> stateId = null, long? updatedAfter = null, ISet<string> metadataLastModified = null, bool skipDependencies = true, ICollection<long>? workTicketRefs = null, long? minimumSyncInfoId = null, bool returnAll = false)
	{
		var uriBuilder = new UriBuilder(new Uri(this.Client.BaseUri, $"WT"));
		// Parameter names come from nameof, so renaming a method parameter also renames the query
		// key the server receives; contractIds keeps the server's key "contractId".
		var query = new HttpQueryBuilder()
			.Add("contractId", contractIds)
			.Add(nameof(stateId), stateId)
			.Add(nameof(updatedAfter), updatedAfter)
			.Add(nameof(metadataLastModified), metadataLastModified)
			.Add(nameof(skipDependencies), skipDependencies)
			;
		// Setting Query replaces the builder's whole query, so the final Uri carries only the keys
		// added above.
		uriBuilder.Query = query.ToString();
		var requestUri = uriBuilder.Uri;
		return new HttpRequestMessage(HttpMethod.Get, requestUri);
	}

	/// <summary>
	/// Here ct sits between skipDependencies and the trailing options, while NewEntitiesRequest
	/// lists those options right after skipDependencies. They are therefore passed by name so each
	/// value reaches its own parameter.
	/// </summary>
	public Task<HttpResult<MobileListResult<WT_MDTO>>> Entities(ICollection<long>? contractIds = null, ISet<long> stateId = null, long? updatedAfter = null, ISet<string> metadataLastModified = null, bool skipDependencies = true, CancellationToken ct = default, ICollection<long>? workTicketRefs = null, long? minimumSyncInfoId = null, bool returnAll = false)
		=> this.Call<MobileListResult<WT_MDTO>>(() => this.NewEntitiesRequest(contractIds, stateId, updatedAfter, metadataLastModified, skipDependencies, workTicketRefs: workTicketRefs, minimumSyncInfoId: minimumSyncInfoId, returnAll: returnAll), ct);

	//
	// GET WT/FormTask/WorkFormData
	//

	public HttpRequestMessage NewZippedWorkFormDataRequest(ISet<long> id)
	{
		// The id set goes out under the query key "id", taken from the parameter name.
		var uriBuilder = new UriBuilder(new Uri(this.Client.BaseUri, $"WT/FormTask/WorkFormData"));
		var query = new HttpQueryBuilder()
			.Add(nameof(id), id)
			;
		uriBuilder.Query = query.ToString();
		var requestUri = uriBuilder.Uri;
		return new HttpRequestMessage(HttpMethod.Get, requestUri);
	}

	/// <summary>
	/// Uses Download instead of Call, so the response body is handed back as a Stream rather than
	/// deserialized.
	/// </summary>
	public Task<HttpResult<Stream>> ZippedWorkFormData(ISet<long> id, CancellationToken ct = default)
		=> this.Download(() => this.NewZippedWorkFormDataRequest(id), ct);

	//
	// GET WT/search
	//

	public HttpRequestMessage NewSearchRequest(string searchParams, int offset, int limit, ISet<string> metadataLastModified, bool skipDependencies)
	{
		var uriBuilder = new UriBuilder(new Uri(this.Client.BaseUri, $"WT/search"));
		// All five values are required here, and offset and limit pass through unchanged with no
		// range check.
		var query = new HttpQueryBuilder()
			.Add(nameof(searchParams), searchParams)
			.Add(nameof(offset), offset)
			.Add(nameof(limit), limit)
			.Add(nameof(metadataLastModified), metadataLastModified)
			.Add(nameof(skipDependencies), skipDependencies)
			;
		uriBuilder.Query = query.ToString();
		var requestUri = uriBuilder.Uri;
		return new HttpRequestMessage(HttpMethod.Get, requestUri);
	}

	public Task<HttpResult<MobileListResult<WT_MDTO>>> Search(string searchParams, int offset, int limit, ISet<string> metadataLastModified, bool skipDependencies, CancellationToken ct = default)
		=> this.Call<MobileListResult<WT_MDTO>>(() => this.NewSearchRequest(searchParams, offset, limit, metadataLastModified, skipDependencies), ct);

	//
	// GET WT/{id}
	//

	public HttpRequestMessage NewEntityByIdRequest(long id, ISet<string> metadataLastModified = null, bool fetchUpdates = false, bool skipDependencies = true, bool includeData = false, bool includeSignatures = false)
	{
		// The id goes into the path, and only the three values added below become query keys.
		var uriBuilder = new UriBuilder(new Uri(this.Client.BaseUri, $"WT/{id}"));
		var query = new HttpQueryBuilder()
			.Add(nameof(metadataLastModified), metadataLastModified)
			.Add(nameof(fetchUpdates), fetchUpdates)
			.Add(nameof(skipDependencies), skipDependencies)
			;
		uriBuilder.Query = query.ToString();
		var requestUri = uriBuilder.Uri;
		return new HttpRequestMessage(HttpMethod.Get, requestUri);
	}

	/// <summary>
	/// As in Entities, ct precedes includeData and includeSignatures, so those two are passed by
	/// name.
	/// </summary>
	public Task<HttpResult<MobileListResult<WT_MDTO>>> EntityById(long id, ISet<string> metadataLastModified = null, bool fetchUpdates = false, bool skipDependencies = true, CancellationToken ct = default, bool includeData = false, bool includeSignatures = false)
		=> this.Call<MobileListResult<WT_MDTO>>(() => this.NewEntityByIdRequest(id, metadataLastModified, fetchUpdates, skipDependencies, includeData: includeData, includeSignatures: includeSignatures), ct);

	//
	// GET WT/{id}/FormTask/{formTaskId}/WorkFormData/{formDataId}/content
	//

	public HttpRequestMessage NewContentRequest(long id, long formTaskId, long formDataId)
	{
		// This path has no query, so the Uri is resolved directly without a UriBuilder. The three
		// ids fill the path in parameter order: ticket, form task, form data.
		var requestUri = new Uri(this.Client.BaseUri, $"WT/{id}/FormTask/{formTaskId}/WorkFormData/{formDataId}/content");
		return new HttpRequestMessage(HttpMethod.Get, requestUri);
	}

	public Task<HttpResult<Stream>> Content(long id, long formTaskId, long formDataId, CancellationToken ct = default)
		=> this.Download(() => this.NewContentRequest(id, formTaskId, formDataId), ct);

	//
	// GET WT/{id}/Update/{updateId}/File/{updateFileId}/content
	//

	public HttpRequestMessage NewFileContentRequest(long id, long updateId, long updateFileId)
	{
		// Shares its id chain with the thumbnail request below and differs only in the final
		// segment, content.
		var requestUri = new Uri(this.Client.BaseUri, $"WT/{id}/Update/{updateId}/File/{updateFileId}/content");
		return new HttpRequestMessage(HttpMethod.Get, requestUri);
	}

	public Task<HttpResult<Stream>> FileContent(long id, long updateId, long updateFileId, CancellationToken ct = default)
		=> this.Download(() => this.NewFileContentRequest(id, updateId, updateFileId), ct);

	//
	// GET WT/{id}/Update/{updateId}/File/{updateFileId}/thumbnail
	//

	public HttpRequestMessage NewFileThumbnailRequest(long id, long updateId, long updateFileId)
	{
		// Same path as the file content request but ending in thumbnail. Both are fetched as
		// streams through Download.
		var requestUri = new Uri(this.Client.BaseUri, $"WT/{id}/Update/{updateId}/File/{updateFileId}/thumbnail");
		return new HttpRequestMessage(HttpMethod.Get, requestUri);
	}

	public Task<HttpResult<Stream>> FileThumbnail(long id, long updateId, long updateFileId, CancellationToken ct = default)
		=> this.Download(() => this.NewFileThumbnailRequest(id, updateId, updateFileId), ct);

	//
	// POST WT
	//

	public HttpRequestMessage NewCreateRequest(WTCreate body)
	{
		var requestUri = new Uri(this.Client.BaseUri, $"WT");
		// The body is serialized when the request is built, so later changes to body do not reach
		// a request that already exists.
		var content = this.NewJsonContent(body);
		return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = content };
	}

	/// <summary>
	/// Posts to the collection path WT itself. The created ticket comes back inside a
	/// MobileListResult of WT_MDTO.
	/// </summary>
	public Task<HttpResult<MobileListResult<WT_MDTO>>> Create(WTCreate body, CancellationToken ct = default)
		=> this.Call<MobileListResult<WT_MDTO>>(() => this.NewCreateRequest(body), ct);

	//
	// POST WT/{id}
	//

	public HttpRequestMessage NewEditRequest(long id, WTEdit body)
	{
		// Uses the same path as the GET by id but with POST and a WTEdit body, so the HTTP method
		// alone tells edit from read.
		var requestUri = new Uri(this.Client.BaseUri, $"WT/{id}");
		var content = this.NewJsonContent(body);
		return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = content };
	}

	public Task<HttpResult<MobileListResult<WT_MDTO>>> Edit(long id, WTEdit body, CancellationToken ct = default)
		=> this.Call<MobileListResult<WT_MDTO>>(() => this.NewEditRequest(id, body), ct);

	//
	// POST WT/{id}/FormTask
	//

	public HttpRequestMessage NewCreateFormTaskRequest(long id, WTFormTaskCreate body)
	{
		var requestUri = new Uri(this.Client.BaseUri, $"WT/{id}/FormTask");
		var content = this.NewJsonContent(body);
		return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = content };
	}

	/// <summary>
	/// Unlike the ticket endpoints, form task actions return a list of WTFormTask_DTO.
	/// </summary>
	public Task<HttpResult<MobileListResult<WTFormTask_DTO>>> CreateFormTask(long id, WTFormTaskCreate body, CancellationToken ct = default)
		=> this.Call<MobileListResult<WTFormTask_DTO>>(() => this.NewCreateFormTaskRequest(id, body), ct);

	//
	// POST WT/{id}/FormTask/{formTaskId}/reset
	//

	public HttpRequestMessage NewResetFormTaskRequest(long id, long formTaskId, WTFormTaskReset body)
	{
		// Reset carries its own WTFormTaskReset body to the form task's reset path.
		var requestUri = new Uri(this.Client.BaseUri, $"WT/{id}/FormTask/{formTaskId}/reset");
		var content = this.NewJsonContent(body);
		return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = content };
	}

	public Task<HttpResult<MobileListResult<WTFormTask_DTO>>> ResetFormTask(long id, long formTaskId, WTFormTaskReset body, CancellationToken ct = default)
		=> this.Call<MobileListResult<WTFormTask_DTO>>(() => this.NewResetFormTaskRequest(id, formTaskId, body), ct);

	//
	// POST WT/{id}/FormTask/{formTaskId}/submit/PDF
	//

	public HttpRequestMessage NewUpdateFormTaskRequest(long id, long formTaskId, WTFormTaskSubmitPDF body)
	{
		// Overloads share one name, and the body's static type picks the endpoint: a
		// WTFormTaskSubmitPDF ends in submit/PDF.
		var requestUri = new Uri(this.Client.BaseUri, $"WT/{id}/FormTask/{formTaskId}/submit/PDF");
		var content = this.NewJsonContent(body);
		return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = content };
	}

	/// <summary>
	/// The overload is resolved at compile time from the body's declared type, so a body typed as a
	/// common base would not pick either overload.
	/// </summary>
	public Task<HttpResult<MobileListResult<WTFormTask_DTO>>> UpdateFormTask(long id, long formTaskId, WTFormTaskSubmitPDF body, CancellationToken ct = default)
		=> this.Call<MobileListResult<WTFormTask_DTO>>(() => this.NewUpdateFormTaskRequest(id, formTaskId, body), ct);

	//
	// POST WT/{id}/FormTask/{formTaskId}/submit/native
	//

	public HttpRequestMessage NewUpdateFormTaskRequest(long id, long formTaskId, WTFormTaskSubmitNative body)
	{
		// A WTFormTaskSubmitNative body selects this overload and the submit/native path.
		var requestUri = new Uri(this.Client.BaseUri, $"WT/{id}/FormTask/{formTaskId}/submit/native");
		var content = this.NewJsonContent(body);
		return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = content };
	}

	public Task<HttpResult<MobileListResult<WTFormTask_DTO>>> UpdateFormTask(long id, long formTaskId, WTFormTaskSubmitNative body, CancellationToken ct = default)
		=> this.Call<MobileListResult<WTFormTask_DTO>>(() => this.NewUpdateFormTaskRequest(id, formTaskId, body), ct);

	//
	// POST WT/{id}/Update/{updateId}/File/{updateFileId}
	//

	public HttpRequestMessage NewEditFileRequest(long id, long updateId, long updateFileId, WTUpdateFileEdit body)
	{
		// The path runs ticket, update, file in the order of the three id parameters; the edited
		// file comes back as UpdateFile_DTO.
		var requestUri = new Uri(this.Client.BaseUri, $"WT/{id}/Update/{updateId}/File/{updateFileId}");
		var content = this.NewJsonContent(body);
		return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = content };
	}

	public Task<HttpResult<MobileListResult<UpdateFile_DTO>>> EditFile(long id, long updateId, long updateFileId, WTUpdateFileEdit body, CancellationToken ct = default)
		=> this.Call<MobileListResult<UpdateFile_DTO>>(() => this.NewEditFileRequest(id, updateId, updateFileId, body), ct);

	//
	// POST WT/{id}/Update/{updateId}/MaterialUsage/{materialUsageId}
	//

	public HttpRequestMessage NewEditMaterialUsageRequest(long id, long updateId, long materialUsageId, WTMaterialUsageEdit body)
	{
		// Same nesting as the file edit but under MaterialUsage, returning MaterialUsage_DTO.
		var requestUri = new Uri(this.Client.BaseUri, $"WT/{id}/Update/{updateId}/MaterialUsage/{materialUsageId}");
		var content = this.NewJsonContent(body);
		return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = content };
	}

	public Task<HttpResult<MobileListResult<MaterialUsage_DTO>>> EditMaterialUsage(long id, long updateId, long materialUsageId, WTMaterialUsageEdit body, CancellationToken ct = default)
		=> this.Call<MobileListResult<MaterialUsage_DTO>>(() => this.NewEditMaterialUsageRequest(id, updateId, materialUsageId, body), ct);

	//
	// POST WT/{id}/Update/{updateId}/MiscellaneousUsage/{miscellaneousUsageId}
	//

	public HttpRequestMessage NewEditMiscellaneousUsageRequest(long id, long updateId, long miscellaneousUsageId, WTMiscellaneousUsageEdit body)
	{
		// Same nesting again under MiscellaneousUsage, returning MiscellaneousUsage_DTO.
		var requestUri = new Uri(this.Client.BaseUri, $"WT/{id}/Update/{updateId}/MiscellaneousUsage/{miscellaneousUsageId}");
		var content = this.NewJsonContent(body);
		return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = content };
	}

	public Task<HttpResult<MobileListResult<MiscellaneousUsage_DTO>>> EditMiscellaneousUsage(long id, long updateId, long miscellaneousUsageId, WTMiscellaneousUsageEdit body, CancellationToken ct = default)
		=> this.Call<MobileListResult<MiscellaneousUsage_DTO>>(() => this.NewEditMiscellaneousUsageRequest(id, updateId, miscellaneousUsageId, body), ct);

	//
	// POST WT/{id}/comment
	//

	public HttpRequestMessage NewCommentRequest(long id, WTUpdate body)
	{
		// Takes the same WTUpdate body type as Update below; only the final segment, comment
		// versus update, tells the two apart.
		var requestUri = new Uri(this.Client.BaseUri, $"WT/{id}/comment");
		var content = this.NewJsonContent(body);
		return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = content };
	}

	public Task<HttpResult<MobileListResult<WT_MDTO>>> Comment(long id, WTUpdate body, CancellationToken ct = default)
		=> this.Call<MobileListResult<WT_MDTO>>(() => this.NewCommentRequest(id, body), ct);

	//
	// POST WT/{id}/transit
	//

	public HttpRequestMessage NewTransitRequest(long id, WTTransit body)
	{
		// Transit posts a WTTransit body and returns the ticket list like the other ticket-level
		// actions.
		var requestUri = new Uri(this.Client.BaseUri, $"WT/{id}/transit");
		var content = this.NewJsonContent(body);
		return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = content };
	}

	public Task<HttpResult<MobileListResult<WT_MDTO>>> Transit(long id, WTTransit body, CancellationToken ct = default)
		=> this.Call<MobileListResult<WT_MDTO>>(() => this.NewTransitRequest(id, body), ct);

	//
	// POST WT/{id}/update
	//

	public HttpRequestMessage NewUpdateRequest(long id, WTUpdate body)
	{
		// Same body type as Comment but sent to the update path.
		var requestUri = new Uri(this.Client.BaseUri, $"WT/{id}/update");
		var content = this.NewJsonContent(body);
		return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = content };
	}

	public Task<HttpResult<MobileListResult<WT_MDTO>>> Update(long id, WTUpdate body, CancellationToken ct = default)
		=> this.Call<MobileListResult<WT_MDTO>>(() => this.NewUpdateRequest(id, body), ct);
}

/// <summary>
/// Has a single parameterless GET that returns every state machine in one list.
/// </summary>
public sealed class WTStateMachineResource : RestResource
{
	internal WTStateMachineResource(ImmsClient client) : base(client) { }

	//
	// GET WTStateMachine
	//

	public HttpRequestMessage NewAllEntitiesRequest()
	{
		var requestUri = new Uri(this.Client.BaseUri, $"WTStateMachine");
		return new HttpRequestMessage(HttpMethod.Get, requestUri);
	}

	public Task<HttpResult<MobileListResult<WTStateMachine_DTO>>> AllEntities(CancellationToken ct = default)
		=> this.Call<MobileListResult<WTStateMachine_DTO>>(() => this.NewAllEntitiesRequest(), ct);
}

/// <summary>
/// Same shape as the state machine resource, but for WTState records.
/// </summary>
public sealed class WTStateResource : RestResource
{
	internal WTStateResource(ImmsClient client) : base(client) { }

	//
	// GET WTState
	//

	public HttpRequestMessage NewAllEntitiesRequest()
	{
		var requestUri = new Uri(this.Client.BaseUri, $"WTState");
		return new HttpRequestMessage(HttpMethod.Get, requestUri);
	}

	public Task<HttpResult<MobileListResult<WTState_DTO>>> AllEntities(CancellationToken ct = default)
		=> this.Call<MobileListResult<WTState_DTO>>(() => this.NewAllEntitiesRequest(), ct);
}

/// <summary>
/// Reads updates filtered by contract, ticket, category and change time.
/// </summary>
public sealed class WTUpdateResource : RestResource
{
	internal WTUpdateResource(ImmsClient client) : base(client) { }

	//
	// GET WTUpdate
	//

	public HttpRequestMessage NewEntitiesRequest(ICollection<long>? contractIds = null, ICollection<long>? workTicketIdSyncIds = null, ISet<long> categoryIds = null, long? updatedAfter = null, ISet<string> metadataLastModified = null, bool skipDependencies = true, long? minimumSyncInfoId = null, bool returnAll = false)
	{
		var uriBuilder = new UriBuilder(new Uri(this.Client.BaseUri, $"WTUpdate"));
		// Three query keys differ from the parameter names: contractIds becomes contractId,
		// workTicketIdSyncIds becomes wtId and categoryIds becomes categoryId. Renaming these
		// parameters leaves those keys as they are, unlike the nameof keys below.
		var query = new HttpQueryBuilder()
			.Add("contractId", contractIds)
			.Add("wtId", workTicketIdSyncIds)
			.Add("categoryId", categoryIds)
			.Add(nameof(updatedAfter), updatedAfter)
			.Add(nameof(metadataLastModified), metadataLastModified)
			.Add(nameof(skipDependencies), skipDependencies)
			;
		uriBuilder.Query = query.ToString();
		var requestUri = uriBuilder.Uri;
		return new HttpRequestMessage(HttpMethod.Get, requestUri);
	}

	/// <summary>
	/// ct again splits the parameter order, so minimumSyncInfoId and returnAll are passed by name.
	/// </summary>
	public Task<HttpResult<MobileListResult<ImmsEntityUpdate_DTO>>> Entities(ICollection<long>? contractIds = null, ICollection<long>? workTicketIdSyncIds = null, ISet<long> categoryIds = null, long? updatedAfter = null, ISet<string> metadataLastModified = null, bool skipDependencies = true, CancellationToken ct = default, long? minimumSyncInfoId = null, bool returnAll = false)
		=> this.Call<MobileListResult<ImmsEntityUpdate_DTO>>(() => this.NewEntitiesRequest(contractIds, workTicketIdSyncIds, categoryIds, updatedAfter, metadataLastModified, skipDependencies, minimumSyncInfoId: minimumSyncInfoId, returnAll: returnAll), ct);
}

#pragma warning restore CS1591, UF2910, UF9002, UF9003, UF9005, UF9006, UF9007, UF9008, UF9011, UF9012, UF9013, UF9014, UF9016, UF9017, UF9018, UF9019, UF9020, UF9021, UF9022, UF9023, UF9024, UF9025, UF9026, UF9027, UF9028, UF9029, UF9030, UF9031, UF9032, UF9033, UF9034, UF9035, UF9036
