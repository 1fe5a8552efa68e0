/*
 * Fetches all location attributes with an unfiltered GET on "LocationAttribute" and decodes a
 * MobileListResult of LocationAttribute_MDTO.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#nullable disable

namespace LordaLin.Imms.Client;

public sealed class LocationAttributeResource : RestResource
{
	internal LocationAttributeResource(ImmsClient client) : base(client) { }

	public HttpRequestMessage NewAllEntitiesRequest()
		=> new(
				HttpMethod.Get,
				new Uri(Client.BaseUri, $"LocationAttribute")
			);

	public Task<HttpResult<MobileListResult<LocationAttribute_MDTO>>> AllEntities(CancellationToken ct = default)
		=> Call<MobileListResult<LocationAttribute_MDTO>>(() => NewAllEntitiesRequest(), ct);
}
