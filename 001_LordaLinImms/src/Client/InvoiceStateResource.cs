/*
 * Fetches all invoice states with a parameterless GET on "InvoiceState" and decodes them as a
 * MobileListResult of InvoiceState_DTO.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#nullable disable

namespace LordaLin.Imms.Client;

public sealed class InvoiceStateResource : RestResource
{
	internal InvoiceStateResource(ImmsClient client) : base(client) { }

	public HttpRequestMessage NewAllEntitiesRequest()
		=> new(
				HttpMethod.Get,
				new Uri(Client.BaseUri, $"InvoiceState")
			);

	public Task<HttpResult<MobileListResult<InvoiceState_DTO>>> AllEntities(CancellationToken ct = default)
		=> Call<MobileListResult<InvoiceState_DTO>>(() => NewAllEntitiesRequest(), ct);
}
