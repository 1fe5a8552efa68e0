/*
 * Wraps the public case endpoints of a REST service. Each operation pairs a builder that makes an
 * HttpRequestMessage against Client.BaseUri with an async method. That method passes the builder
 * as a lambda to the inherited Call, CallVoid or Download helper, so the base class gets a request
 * factory rather than a finished message. Every endpoint here uses POST except the attribute file
 * download, which uses GET.
 */
namespace LordaLin.Imms.Client;

public sealed class SRPublicResource : RestResource {
	/// <summary>
	/// The constructor is internal, so only code in this assembly can create the resource, passing
	/// the client whose BaseUri every builder resolves against.
	/// </summary>
	internal SRPublicResource(ImmsClient client) : base(client) { }

	public System.Net.Http.HttpRequestMessage NewAttributeFileRequest(long? fileId) {
		var uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"public/cases/attribute/file"));

		var query = new HttpQueryBuilder();

		// nameof makes the query key the literal "fileId", which stays in step with the parameter
		// name.
		query.Add(nameof(fileId), fileId);

		// Setting Query replaces any query string the resolved URI already had.
		uriBuilder.Query = query.ToString();

		var finalUri = uriBuilder.Uri;

		return new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, finalUri);
	}
	public async Task<HttpResult<System.IO.Stream>> AttributeFile(long? fileId, CancellationToken ct = default) {
		// This operation returns the response body as a Stream through Download instead of
		// deserializing it.
		return await Download(() => NewAttributeFileRequest(fileId), ct);
	}
	
	public System.Net.Http.HttpRequestMessage NewCreateRequest(SRCreate_IDTO body) {
		var uri = new Uri(Client.BaseUri, "public/cases/create");
		return new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, uri) { Content = NewJsonContent(body) };
	}
	public async System.Threading.Tasks.Task<HttpResult<SR_PDTO>> Create(SRCreate_IDTO body, CancellationToken ct = default) {
		return await Call<SR_PDTO>(() => NewCreateRequest(body), ct);
	}
	public System.Net.Http.HttpRequestMessage NewCreateLinkRequest(SRLinkCreate_PIDTO body) {
		var uri = new Uri(Client.BaseUri, "public/cases/links/create");
		return new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, uri) { Content = NewJsonContent(body) };
	}
	public async System.Threading.Tasks.Task<HttpResult<string>> CreateLink(SRLinkCreate_PIDTO body, CancellationToken ct = default) {
		// CallVoid is used because this endpoint returns no typed body; the result carries a
		// string.
		return await CallVoid(() => NewCreateLinkRequest(body), ct);
	}
	public System.Net.Http.HttpRequestMessage NewDeleteLinkRequest(long id) {
		var uri = new Uri(Client.BaseUri, $"public/cases/links/delete/{id}");
		// The delete is a POST with the id in the path and no content.
		return new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, uri);
	}
	public async System.Threading.Tasks.Task<HttpResult<string>> DeleteLink(long id, CancellationToken ct = default) {
		return await CallVoid(() => NewDeleteLinkRequest(id), ct);
	}
	public System.Net.Http.HttpRequestMessage NewEntitiesRequest(SRFilters_PIDTO body) {
		var uri = new Uri(Client.BaseUri, "public/cases/search");
		return new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, uri) { Content = NewJsonContent(body) };
	}
	public async System.Threading.Tasks.Task<HttpResult<SRList_PDTO>> Entities(SRFilters_PIDTO body, CancellationToken ct = default) {
		return await Call<SRList_PDTO>(() => NewEntitiesRequest(body), ct);
	}
	public System.Net.Http.HttpRequestMessage NewUpdateSearchRequest(SRUpdateFieldFilters_PIDTO body) {
		var uri = new Uri(Client.BaseUri, "public/cases/update/search");
		return new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, uri) { Content = NewJsonContent(body) };
	}
	public async System.Threading.Tasks.Task<HttpResult<System.Collections.Generic.IList<SRUpdate_PDTO>>> UpdateSearch(SRUpdateFieldFilters_PIDTO body, CancellationToken ct = default) {
		return await Call<System.Collections.Generic.IList<SRUpdate_PDTO>>(() => NewUpdateSearchRequest(body), ct);
	}
	public System.Net.Http.HttpRequestMessage NewUpdateRequest(long id, SRUpdate_PIDTO body) {
		// The id goes in the path while the changes travel as JSON content.
		var uri = new Uri(Client.BaseUri, $"public/cases/update/{id}");
		return new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, uri) { Content = NewJsonContent(body) };
	}
	public async System.Threading.Tasks.Task<HttpResult<SRUpdate_PDTO>> Update(long id, SRUpdate_PIDTO body, CancellationToken ct = default) {
		return await Call<SRUpdate_PDTO>(() => NewUpdateRequest(id, body), ct);
	}
}
