/*
 * Covers the public drawing-set endpoints under "public/drawingsets". Create, search and edit each
 * POST a JSON body built by NewJsonContent and decode one transfer object rather than a
 * MobileListResult.
 */
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#nullable disable

namespace LordaLin.Imms.Client;

public sealed class DrawingSetPublicResource : RestResource
{
	internal DrawingSetPublicResource(ImmsClient client) : base(client) { }

	public HttpRequestMessage NewCreateRequest(DrawingSetCreateEdit_IDTO body)
		=> new(
				HttpMethod.Post,
				new Uri(Client.BaseUri, $"public/drawingsets")
			) { Content = NewJsonContent(body) };

	public Task<HttpResult<DrawingSet_PDTO>> Create(DrawingSetCreateEdit_IDTO body, CancellationToken ct = default)
		=> Call<DrawingSet_PDTO>(() => NewCreateRequest(body), ct);

	/// <summary>
	/// Search filters travel in the POST body to the ".../search" path, not in a query string, and
	/// the reply is a single DrawingSetList_PDTO.
	/// </summary>
	public HttpRequestMessage NewEntitiesRequest(DrawingSetFilters_PIDTO body)
		=> new(
				HttpMethod.Post,
				new Uri(Client.BaseUri, $"public/drawingsets/search")
			) { Content = NewJsonContent(body) };

	public Task<HttpResult<DrawingSetList_PDTO>> Entities(DrawingSetFilters_PIDTO body, CancellationToken ct = default)
		=> Call<DrawingSetList_PDTO>(() => NewEntitiesRequest(body), ct);

	/// <summary>
	/// Editing also uses POST, to the id path (id 5 gives "public/drawingsets/5"), with the same
	/// DrawingSetCreateEdit_IDTO type that Create sends.
	/// </summary>
	public HttpRequestMessage NewEditRequest(long id, DrawingSetCreateEdit_IDTO body)
		=> new(
				HttpMethod.Post,
				new Uri(Client.BaseUri, string.Create(CultureInfo.InvariantCulture, $"public/drawingsets/{id}"))
			) { Content = NewJsonContent(body) };

	public Task<HttpResult<DrawingSet_PDTO>> Edit(long id, DrawingSetCreateEdit_IDTO body, CancellationToken ct = default)
		=> Call<DrawingSet_PDTO>(() => NewEditRequest(id, body), ct);
}
