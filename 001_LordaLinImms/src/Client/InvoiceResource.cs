/*
 * Handles invoices through a filtered GET listing, a download of a file attached to an invoice
 * update, and a PUT that replaces an invoice. Listing filters go into the query string via
 * HttpQueryBuilder, and ids go into the path formatted with the invariant culture. The update body
 * is serialized with NewJsonContent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#nullable disable

namespace LordaLin.Imms.Client;

public sealed class InvoiceResource : RestResource
{
	internal InvoiceResource(ImmsClient client) : base(client) { }

	public HttpRequestMessage NewEntitiesRequest(ISet<long> stateId, ISet<long> contractId, long? updatedAfter, ISet<string> metadataLastModified, bool skipDependencies)
		=> new(
				HttpMethod.Get,
				new UriBuilder(new Uri(Client.BaseUri, "Invoice"))
					{ Query = new HttpQueryBuilder() { { "stateId", stateId }, { "contractId", contractId }, { "updatedAfter", updatedAfter }, { "metadataLastModified", metadataLastModified }, { "skipDependencies", skipDependencies } }.ToString() }.Uri
			);

	public Task<HttpResult<MobileListResult<Invoice_MDTO>>> Entities(ISet<long> stateId, ISet<long> contractId, long? updatedAfter, ISet<string> metadataLastModified, bool skipDependencies, CancellationToken ct = default)
		=> Call<MobileListResult<Invoice_MDTO>>(() => NewEntitiesRequest(stateId, contractId, updatedAfter, metadataLastModified, skipDependencies), ct);

	/// <summary>
	/// The three ids are, in order, the invoice, its update and the file within that update; 10, 2
	/// and 3 give "Invoice/10/Update/2/File/3/content".
	/// </summary>
	public HttpRequestMessage NewFileContentRequest(long id, long updateId, long updateFileId)
		=> new(
				HttpMethod.Get,
				new Uri(Client.BaseUri, string.Create(CultureInfo.InvariantCulture, $"Invoice/{id}/Update/{updateId}/File/{updateFileId}/content"))
			);

	public Task<HttpResult<Stream>> FileContent(long id, long updateId, long updateFileId, CancellationToken ct = default)
		=> Download(() => NewFileContentRequest(id, updateId, updateFileId), ct);

	public HttpRequestMessage NewUpdateRequest(long id, Invoice_MDTO body)
		=> new(
				HttpMethod.Put,
				new Uri(Client.BaseUri, string.Create(CultureInfo.InvariantCulture, $"Invoice/{id}"))
			) { Content = NewJsonContent(body) };

	/// <summary>
	/// CallVoid is used because no entity is decoded from the reply, and the typed result is
	/// HttpResult&lt;string&gt;.
	/// </summary>
	public Task<HttpResult<string>> Update(long id, Invoice_MDTO body, CancellationToken ct = default)
		=> CallVoid(() => NewUpdateRequest(id, body), ct);
}
