/*
 * Builds HTTP requests for the bill-of-material endpoints and hands them to the inherited Call and
 * CallVoid helpers. Each New…Request method only builds a request, and the paired async method
 * passes it in as a factory lambda.
 */
namespace LordaLin.Imms.Client;

using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

public sealed class BillOfMaterialResource : RestResource
{
    internal BillOfMaterialResource(ImmsClient client) : base(client) { }

    // GET /BillOfMaterial
    public HttpRequestMessage NewGetInStatusRequest(string status, bool statusInverted)
    {
        var builder = new UriBuilder(new Uri(Client.BaseUri, "BillOfMaterial"));
        // The status text and the inverted flag go into the query string, for example status
        // "Open" with statusInverted false.
        var query = new HttpQueryBuilder();
        query.Add("status", status);
        query.Add("statusInverted", statusInverted);
        builder.Query = query.ToString();
        var uri = builder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    public Task<HttpResult<MobileListResult<BillOfMaterial_DTO>>> GetInStatus(string status, bool statusInverted, CancellationToken ct = default)
        => Call<MobileListResult<BillOfMaterial_DTO>>(() => NewGetInStatusRequest(status, statusInverted), ct);

    // POST /BillOfMaterial/{id}/purchasingInfo
    public HttpRequestMessage NewUpdatePurchasingInfoRequest(long id, BillOfMaterial_DTO body)
    {
        // Invariant formatting keeps the id free of culture-specific characters, so 42 becomes
        // "BillOfMaterial/42/purchasingInfo".
        var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"BillOfMaterial/{id}/purchasingInfo"));
        return new HttpRequestMessage(HttpMethod.Post, uri) { Content = NewJsonContent(body) };
    }

    public Task<HttpResult<string>> UpdatePurchasingInfo(long id, BillOfMaterial_DTO body, CancellationToken ct = default)
        => CallVoid(() => NewUpdatePurchasingInfoRequest(id, body), ct);
}
