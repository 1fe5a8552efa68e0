using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#nullable disable

namespace LordaLin.Imms.Client;

/// <summary>
/// Endpoints under the public/drawingsets route, which return and take the _PDTO and _IDTO shapes
/// rather than the _MDTO ones.
/// </summary>
public sealed class DrawingSetPublicResource : RestResource
{
	internal DrawingSetPublicResource(ImmsClient client) : base(client) { }

	public HttpRequestMessage NewCreateRequest(DrawingSetCreateEdit_IDTO arg0)
		=> new(
				HttpMethod.Post,
				new Uri(Client.BaseUri, $"public/drawingsets")
			) { Content = NewJsonContent(arg0) };

	public Task<HttpResult<DrawingSet_PDTO>> Create(DrawingSetCreateEdit_IDTO arg0, CancellationToken ct = default)
		=> Call<DrawingSet_PDTO>(() => NewCreateRequest(arg0), ct);

	/// <summary>
	/// The search is a POST with the filters as a JSON body, not query parameters.
	/// </summary>
	public HttpRequestMessage NewEntitiesRequest(DrawingSetFilters_PIDTO arg0)
		=> new(
				HttpMethod.Post,
				new Uri(Client.BaseUri, $"public/drawingsets/search")
			) { Content = NewJsonContent(arg0) };

	public Task<HttpResult<DrawingSetList_PDTO>> Entities(DrawingSetFilters_PIDTO arg0, CancellationToken ct = default)
		=> Call<DrawingSetList_PDTO>(() => NewEntitiesRequest(arg0), ct);

	/// <summary>
	/// Edit is sent as POST to the id path with the same DTO type that Create uses, so one payload
	/// shape serves both calls.
	/// </summary>
	public HttpRequestMessage NewEditRequest(long id, DrawingSetCreateEdit_IDTO arg1)
		=> new(
				HttpMethod.Post,
				new Uri(Client.BaseUri, string.Create(CultureInfo.InvariantCulture, $"public/drawingsets/{id}"))
			) { Content = NewJsonContent(arg1) };

	public Task<HttpResult<DrawingSet_PDTO>> Edit(long id, DrawingSetCreateEdit_IDTO arg1, CancellationToken ct = default)
		=> Call<DrawingSet_PDTO>(() => NewEditRequest(id, arg1), ct);
}
