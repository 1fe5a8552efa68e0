/*
 * Searches locations through the public API by posting LocationFilters_PIDTO as JSON to
 * "public/locations/search". The reply is decoded as a single LocationList_PDTO.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#nullable disable

namespace LordaLin.Imms.Client;

public sealed class LocationPublicResource : RestResource
{
	internal LocationPublicResource(ImmsClient client) : base(client) { }

	public HttpRequestMessage NewEntitiesRequest(LocationFilters_PIDTO body)
		=> new(
				HttpMethod.Post,
				new Uri(Client.BaseUri, $"public/locations/search")
			) { Content = NewJsonContent(body) };

	public Task<HttpResult<LocationList_PDTO>> Entities(LocationFilters_PIDTO body, CancellationToken ct = default)
		=> Call<LocationList_PDTO>(() => NewEntitiesRequest(body), ct);
}
