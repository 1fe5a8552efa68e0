/*
 * Fetches all labor categories with an unfiltered GET on "LaborCategory" and decodes a
 * MobileListResult of LaborCategory_DTO.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#nullable disable

namespace LordaLin.Imms.Client;

public sealed class LaborCategoryResource : RestResource
{
	internal LaborCategoryResource(ImmsClient client) : base(client) { }

	public HttpRequestMessage NewAllEntitiesRequest()
		=> new(
				HttpMethod.Get,
				new Uri(Client.BaseUri, $"LaborCategory")
			);

	public Task<HttpResult<MobileListResult<LaborCategory_DTO>>> AllEntities(CancellationToken ct = default)
		=> Call<MobileListResult<LaborCategory_DTO>>(() => NewAllEntitiesRequest(), ct);
}
