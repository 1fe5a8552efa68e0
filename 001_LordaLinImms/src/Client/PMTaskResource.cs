/*
 * Builds and sends the HTTP calls for the PMTask endpoints under Client.BaseUri. Each endpoint has
 * a pair of methods. A New...Request method resolves a relative path against the base URI, adds
 * query parameters through HttpQueryBuilder or a JSON body through NewJsonContent, and returns an
 * unsent HttpRequestMessage. The matching public method passes a lambda that calls that builder to
 * the inherited Call<T> for typed results or Download for streams, together with the cancellation
 * token. Reads and file fetches use GET, and every request that carries a JSON body uses POST.
 */
using System.Globalization;

namespace LordaLin.Imms.Client;

public sealed class PMTaskResource : RestResource
{
  /// <summary>
  /// The internal constructor means only code in this assembly can create the resource; the client
  /// goes to RestResource and is read back through Client for BaseUri.
  /// </summary>
  internal PMTaskResource(ImmsClient client) : base(client)
  {
  }

  /// <summary>
  /// Builds GET PMTask with seven query parameters (deviceId, formId, includeChildren,
  /// immediateChildrenOnly, updatedAfter, metadataLastModified, skipDependencies), each handed to
  /// HttpQueryBuilder as given. How null sets or null numbers come out in the query is therefore up
  /// to that builder.
  /// </summary>
  public HttpRequestMessage NewEntitiesForDevicesAndFormsRequest(long? deviceId, ISet<long> formId = null, bool includeChildren = false, bool immediateChildrenOnly = false, long? updatedAfter = null, ISet<string> metadataLastModified = null, bool skipDependencies = true, bool isModelCodeOnly = false)
  {
    // System.Uri resolves the relative path against the base: a base path ending in /api/ gives
    // /api/PMTask, but one ending in /api without the slash gives /PMTask, because the last
    // segment is replaced.
    var uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"PMTask"));

    // A fresh builder per request keeps parameters from one call out of another.
    var queryBuilder = new HttpQueryBuilder();

    queryBuilder.Add("deviceId", deviceId);
    queryBuilder.Add("formId", formId);
    queryBuilder.Add("includeChildren", includeChildren);
    queryBuilder.Add("immediateChildrenOnly", immediateChildrenOnly);
    queryBuilder.Add("updatedAfter", updatedAfter);
    queryBuilder.Add("metadataLastModified", metadataLastModified);
    queryBuilder.Add("skipDependencies", skipDependencies);

    // The encoded parameters replace the UriBuilder's query, and uriBuilder.Uri then yields the
    // full address for the GET.
    uriBuilder.Query = queryBuilder.ToString();

    return new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri);
  }

  /// <summary>
  /// Same order as the builder except that ct comes before isModelCodeOnly, so a caller passing
  /// isModelCodeOnly by position must also pass ct; the lambda forwards it by name.
  /// </summary>
  public Task<HttpResult<MobileListResult<PMTask_DTO>>> EntitiesForDevicesAndForms(long? deviceId, ISet<long> formId = null, bool includeChildren = false, bool immediateChildrenOnly = false, long? updatedAfter = null, ISet<string> metadataLastModified = null, bool skipDependencies = true, CancellationToken ct = default, bool isModelCodeOnly = false)
  {
    // Call<T> gets a factory rather than a built message, so RestResource decides when the request
    // is created.
    return Call<MobileListResult<PMTask_DTO>>(() =>
    {
      return NewEntitiesForDevicesAndFormsRequest(deviceId, formId, includeChildren, immediateChildrenOnly, updatedAfter, metadataLastModified, skipDependencies, isModelCodeOnly: isModelCodeOnly);
    }, ct);
  }

  /// <summary>
  /// GET PMTask/Update/WorkFormData with the id set as the id query parameter;
  /// NewZippedWorkFormDataRequest is the same without the Update segment.
  /// </summary>
  public HttpRequestMessage NewZippedUpdateWorkFormDataRequest(ISet<long> id)
  {
    var uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"PMTask/Update/WorkFormData"));

    var queryBuilder = new HttpQueryBuilder();

    queryBuilder.Add("id", id);

    uriBuilder.Query = queryBuilder.ToString();

    return new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri);
  }

  /// <summary>
  /// Uses Download instead of Call, so the caller gets the response as a Stream rather than a typed
  /// model.
  /// </summary>
  public Task<HttpResult<Stream>> ZippedUpdateWorkFormData(ISet<long> id, CancellationToken ct = default)
  {
    return Download(() =>
    {
      return NewZippedUpdateWorkFormDataRequest(id);
    }, ct);
  }

  public HttpRequestMessage NewZippedWorkFormDataRequest(ISet<long> id)
  {
    var uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"PMTask/WorkFormData"));

    var queryBuilder = new HttpQueryBuilder();

    queryBuilder.Add("id", id);

    uriBuilder.Query = queryBuilder.ToString();

    return new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri);
  }

  public Task<HttpResult<Stream>> ZippedWorkFormData(ISet<long> id, CancellationToken ct = default)
  {
    return Download(() =>
    {
      return NewZippedWorkFormDataRequest(id);
    }, ct);
  }

  /// <summary>
  /// The three ids go straight into the path: id 5, updateId 9, updateFileId 3 give
  /// PMTask/5/Update/9/File/3/content. NewFileThumbnailRequest builds the same path ending in
  /// thumbnail.
  /// </summary>
  public HttpRequestMessage NewFileContentRequest(long id, long updateId, long updateFileId)
  {
    var uri = new Uri(Client.BaseUri, $"PMTask/{id}/Update/{updateId}/File/{updateFileId}/content".ToString(CultureInfo.InvariantCulture));

    return new HttpRequestMessage(HttpMethod.Get, uri);
  }

  public Task<HttpResult<Stream>> FileContent(long id, long updateId, long updateFileId, CancellationToken ct = default)
  {
    return Download(() =>
    {
      return NewFileContentRequest(id, updateId, updateFileId);
    }, ct);
  }

  public HttpRequestMessage NewFileThumbnailRequest(long id, long updateId, long updateFileId)
  {
    var uri = new Uri(Client.BaseUri, $"PMTask/{id}/Update/{updateId}/File/{updateFileId}/thumbnail".ToString(CultureInfo.InvariantCulture));

    return new HttpRequestMessage(HttpMethod.Get, uri);
  }

  public Task<HttpResult<Stream>> FileThumbnail(long id, long updateId, long updateFileId, CancellationToken ct = default)
  {
    return Download(() =>
    {
      return NewFileThumbnailRequest(id, updateId, updateFileId);
    }, ct);
  }

  /// <summary>
  /// pmTaskId 4 and formDataId 11 give PMTask/4/WorkFormData/11/content; NewImageContentRequest
  /// uses WorkFormImage in that place.
  /// </summary>
  public HttpRequestMessage NewContentRequest(long pmTaskId, long formDataId)
  {
    var uri = new Uri(Client.BaseUri, $"PMTask/{pmTaskId}/WorkFormData/{formDataId}/content".ToString(CultureInfo.InvariantCulture));

    return new HttpRequestMessage(HttpMethod.Get, uri);
  }

  public Task<HttpResult<Stream>> Content(long pmTaskId, long formDataId, CancellationToken ct = default)
  {
    return Download(() =>
    {
      return NewContentRequest(pmTaskId, formDataId);
    }, ct);
  }

  public HttpRequestMessage NewImageContentRequest(long pmTaskId, long formImageId)
  {
    var uri = new Uri(Client.BaseUri, $"PMTask/{pmTaskId}/WorkFormImage/{formImageId}/content".ToString(CultureInfo.InvariantCulture));

    return new HttpRequestMessage(HttpMethod.Get, uri);
  }

  public Task<HttpResult<Stream>> ImageContent(long pmTaskId, long formImageId, CancellationToken ct = default)
  {
    return Download(() =>
    {
      return NewImageContentRequest(pmTaskId, formImageId);
    }, ct);
  }

  /// <summary>
  /// Uses both carriers: sameWorkForm goes in the query string, while the id set is serialized as
  /// the JSON body of a POST to PMTask/recentCompleted.
  /// </summary>
  public HttpRequestMessage NewEntitiesWithMostRecentCompletedRequest(bool sameWorkForm, ISet<long> body)
  {
    var uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"PMTask/recentCompleted"));

    var queryBuilder = new HttpQueryBuilder();

    queryBuilder.Add("sameWorkForm", sameWorkForm);

    uriBuilder.Query = queryBuilder.ToString();

    return new HttpRequestMessage(HttpMethod.Post, uriBuilder.Uri)
    {
      Content = NewJsonContent(body),
    };
  }

  /// <summary>
  /// The list holds PMTask_MDTO, not the PMTask_DTO that the other task calls return.
  /// </summary>
  public Task<HttpResult<MobileListResult<PMTask_MDTO>>> EntitiesWithMostRecentCompleted(bool sameWorkForm, ISet<long> body, CancellationToken ct = default)
  {
    return Call<MobileListResult<PMTask_MDTO>>(() =>
    {
      return NewEntitiesWithMostRecentCompletedRequest(sameWorkForm, body);
    }, ct);
  }

  /// <summary>
  /// There is no query string, so a plain Uri is enough; the id selection travels as the
  /// PMTaskIdsGetList JSON body.
  /// </summary>
  public HttpRequestMessage NewTasksRequest(PMTaskIdsGetList body)
  {
    var uri = new Uri(Client.BaseUri, $"PMTask/tasks");

    return new HttpRequestMessage(HttpMethod.Post, uri)
    {
      Content = NewJsonContent(body),
    };
  }

  public Task<HttpResult<MobileListResult<PMTask_DTO>>> Tasks(PMTaskIdsGetList body, CancellationToken ct = default)
  {
    return Call<MobileListResult<PMTask_DTO>>(() =>
    {
      return NewTasksRequest(body);
    }, ct);
  }

  /// <summary>
  /// One of two NewUpdateRequest overloads. This (id, srId, PMTaskSetFollowupSR) form posts to
  /// PMTask/{id}/SR/{srId}, so 12 and 7 give PMTask/12/SR/7. The (id, PMTaskUpdate) form posts to
  /// PMTask/{id}/update.
  /// </summary>
  public HttpRequestMessage NewUpdateRequest(long id, long srId, PMTaskSetFollowupSR body)
  {
    var uri = new Uri(Client.BaseUri, $"PMTask/{id}/SR/{srId}".ToString(CultureInfo.InvariantCulture));

    return new HttpRequestMessage(HttpMethod.Post, uri)
    {
      Content = NewJsonContent(body),
    };
  }

  public Task<HttpResult<MobileListResult<PMTask_DTO>>> Update(long id, long srId, PMTaskSetFollowupSR body, CancellationToken ct = default)
  {
    return Call<MobileListResult<PMTask_DTO>>(() =>
    {
      return NewUpdateRequest(id, srId, body);
    }, ct);
  }

  /// <summary>
  /// POST to PMTask/{id}/Update/{updateId}/MaterialUsage/{materialUsageId}; the reply is a list of
  /// MaterialUsage_DTO, not of tasks.
  /// </summary>
  public HttpRequestMessage NewEditMaterialUsageRequest(long id, long updateId, long materialUsageId, PMTaskMaterialUsageEdit body)
  {
    var uri = new Uri(Client.BaseUri, $"PMTask/{id}/Update/{updateId}/MaterialUsage/{materialUsageId}".ToString(CultureInfo.InvariantCulture));

    return new HttpRequestMessage(HttpMethod.Post, uri)
    {
      Content = NewJsonContent(body),
    };
  }

  public Task<HttpResult<MobileListResult<MaterialUsage_DTO>>> EditMaterialUsage(long id, long updateId, long materialUsageId, PMTaskMaterialUsageEdit body, CancellationToken ct = default)
  {
    return Call<MobileListResult<MaterialUsage_DTO>>(() =>
    {
      return NewEditMaterialUsageRequest(id, updateId, materialUsageId, body);
    }, ct);
  }

  /// <summary>
  /// Same shape as the material-usage edit, with the MiscellaneousUsage segment and a
  /// MiscellaneousUsage_DTO list in reply.
  /// </summary>
  public HttpRequestMessage NewEditMiscellaneousUsageRequest(long id, long updateId, long miscellaneousUsageId, PMTaskMiscellaneousUsageEdit body)
  {
    var uri = new Uri(Client.BaseUri, $"PMTask/{id}/Update/{updateId}/MiscellaneousUsage/{miscellaneousUsageId}".ToString(CultureInfo.InvariantCulture));

    return new HttpRequestMessage(HttpMethod.Post, uri)
    {
      Content = NewJsonContent(body),
    };
  }

  public Task<HttpResult<MobileListResult<MiscellaneousUsage_DTO>>> EditMiscellaneousUsage(long id, long updateId, long miscellaneousUsageId, PMTaskMiscellaneousUsageEdit body, CancellationToken ct = default)
  {
    return Call<MobileListResult<MiscellaneousUsage_DTO>>(() =>
    {
      return NewEditMiscellaneousUsageRequest(id, updateId, miscellaneousUsageId, body);
    }, ct);
  }

  /// <summary>
  /// POST to PMTask/{id}/reset with the PMTaskReset body; the reply is a PMTask_DTO list like the
  /// other task changes.
  /// </summary>
  public HttpRequestMessage NewResetRequest(long id, PMTaskReset body)
  {
    var uri = new Uri(Client.BaseUri, $"PMTask/{id}/reset".ToString(CultureInfo.InvariantCulture));

    return new HttpRequestMessage(HttpMethod.Post, uri)
    {
      Content = NewJsonContent(body),
    };
  }

  public Task<HttpResult<MobileListResult<PMTask_DTO>>> Reset(long id, PMTaskReset body, CancellationToken ct = default)
  {
    return Call<MobileListResult<PMTask_DTO>>(() =>
    {
      return NewResetRequest(id, body);
    }, ct);
  }

  /// <summary>
  /// NewSubmitRequest is overloaded on the body type: PMTaskSubmitPDFForm goes to submit/PDF and
  /// PMTaskSubmitNativeForm to submit/native. Overload resolution uses the static type, so a bare
  /// null body is ambiguous and must be cast.
  /// </summary>
  public HttpRequestMessage NewSubmitRequest(long id, PMTaskSubmitPDFForm body)
  {
    var uri = new Uri(Client.BaseUri, $"PMTask/{id}/submit/PDF".ToString(CultureInfo.InvariantCulture));

    return new HttpRequestMessage(HttpMethod.Post, uri)
    {
      Content = NewJsonContent(body),
    };
  }

  public Task<HttpResult<MobileListResult<PMTask_DTO>>> Submit(long id, PMTaskSubmitPDFForm body, CancellationToken ct = default)
  {
    return Call<MobileListResult<PMTask_DTO>>(() =>
    {
      return NewSubmitRequest(id, body);
    }, ct);
  }

  public HttpRequestMessage NewSubmitRequest(long id, PMTaskSubmitNativeForm body)
  {
    var uri = new Uri(Client.BaseUri, $"PMTask/{id}/submit/native".ToString(CultureInfo.InvariantCulture));

    return new HttpRequestMessage(HttpMethod.Post, uri)
    {
      Content = NewJsonContent(body),
    };
  }

  /// <summary>
  /// Chooses the native-form builder by the type of body, as the PDF Submit does.
  /// </summary>
  public Task<HttpResult<MobileListResult<PMTask_DTO>>> Submit(long id, PMTaskSubmitNativeForm body, CancellationToken ct = default)
  {
    return Call<MobileListResult<PMTask_DTO>>(() =>
    {
      return NewSubmitRequest(id, body);
    }, ct);
  }

  /// <summary>
  /// The (id, PMTaskUpdate) overload; id 12 gives PMTask/12/update, unlike the SR follow-up form
  /// above.
  /// </summary>
  public HttpRequestMessage NewUpdateRequest(long id, PMTaskUpdate body)
  {
    var uri = new Uri(Client.BaseUri, $"PMTask/{id}/update".ToString(CultureInfo.InvariantCulture));

    return new HttpRequestMessage(HttpMethod.Post, uri)
    {
      Content = NewJsonContent(body),
    };
  }

  public Task<HttpResult<MobileListResult<PMTask_DTO>>> Update(long id, PMTaskUpdate body, CancellationToken ct = default)
  {
    return Call<MobileListResult<PMTask_DTO>>(() =>
    {
      return NewUpdateRequest(id, body);
    }, ct);
  }
}
