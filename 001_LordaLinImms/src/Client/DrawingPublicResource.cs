/*
 * Wraps the drawing routes under public/drawings, where every request is a POST with a JSON body.
 * Create and Edit return a single Drawing_PDTO, and Entities returns a DrawingList_PDTO; none of
 * these is a MobileListResult like the other resources return. CreateOrEditByExternalId and
 * ResyncAcc go through CallVoid, whose result is typed as HttpResult of string, rather than
 * through Call.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;

namespace LordaLin.Imms.Client;

public sealed class DrawingPublicResource : RestResource
{
    internal DrawingPublicResource(ImmsClient client) : base(client)
    {
    }

    #region Create

    public HttpRequestMessage NewCreateRequest(DrawingCreateEdit_IDTO body)
    {
        // Posts to the collection route itself. Edit targets public/drawings/{id} with the same
        // DrawingCreateEdit_IDTO body type.
        Uri requestUri = new Uri(Client.BaseUri, $"public/drawings");
        return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = NewJsonContent(body) };
    }

    public async Task<HttpResult<Drawing_PDTO>> Create(DrawingCreateEdit_IDTO body, CancellationToken ct = default)
    {
        return await Call<Drawing_PDTO>(() => NewCreateRequest(body), ct);
    }
    #endregion

    #region CreateOrEditByExternalId

    public HttpRequestMessage NewCreateOrEditByExternalIdRequest(DrawingCreateEditByExternalId_IDTO body)
    {
        Uri requestUri = new Uri(Client.BaseUri, $"public/drawings/createOrEdit/external");
        return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = NewJsonContent(body) };
    }

    /// <summary>
    /// The body's own data decides which drawing is affected, since no id is placed in the path.
    /// The request goes through CallVoid instead of Call.
    /// </summary>
    public async Task<HttpResult<string>> CreateOrEditByExternalId(DrawingCreateEditByExternalId_IDTO body, CancellationToken ct = default)
    {
        return await CallVoid(() => NewCreateOrEditByExternalIdRequest(body), ct);
    }
    #endregion

    #region ResyncAcc

    public HttpRequestMessage NewResyncAccRequest(AccDrawing_PIDTO body)
    {
        Uri requestUri = new Uri(Client.BaseUri, $"public/drawings/resyncAcc");
        return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = NewJsonContent(body) };
    }

    public async Task<HttpResult<string>> ResyncAcc(AccDrawing_PIDTO body, CancellationToken ct = default)
    {
        return await CallVoid(() => NewResyncAccRequest(body), ct);
    }
    #endregion

    #region Entities

    public HttpRequestMessage NewEntitiesRequest(DrawingFilters_PIDTO body)
    {
        // The search filters travel in the POST body rather than in a query, under the search
        // sub-route.
        Uri requestUri = new Uri(Client.BaseUri, $"public/drawings/search");
        return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = NewJsonContent(body) };
    }

    public async Task<HttpResult<DrawingList_PDTO>> Entities(DrawingFilters_PIDTO body, CancellationToken ct = default)
    {
        return await Call<DrawingList_PDTO>(() => NewEntitiesRequest(body), ct);
    }
    #endregion

    #region Edit

    public HttpRequestMessage NewEditRequest(long id, DrawingCreateEdit_IDTO body)
    {
        // The id selects the drawing in the path. For example, id 40 gives public/drawings/40. The
        // update is sent with POST, not PUT, and returns the same Drawing_PDTO type as Create.
        Uri requestUri = new Uri(Client.BaseUri, $"public/drawings/{id}".ToString(CultureInfo.InvariantCulture));
        return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = NewJsonContent(body) };
    }

    public async Task<HttpResult<Drawing_PDTO>> Edit(long id, DrawingCreateEdit_IDTO body, CancellationToken ct = default)
    {
        return await Call<Drawing_PDTO>(() => NewEditRequest(id, body), ct);
    }
    #endregion
}
