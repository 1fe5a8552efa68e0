/*
 * Fetches every activity category: NewAllEntitiesRequest builds a bare GET, and AllEntities hands
 * that builder to the base Call to get a typed list.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

#nullable enable

public sealed class ActivityCategoryResource : RestResource
{
    internal ActivityCategoryResource(ImmsClient client) : base(client) { }

    public HttpRequestMessage NewAllEntitiesRequest()
    {
        // If BaseUri has no trailing slash, its last path segment is replaced by ActivityCategory
        // rather than kept.
        Uri uri = new Uri(Client.BaseUri, $"ActivityCategory");
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    public Task<HttpResult<MobileListResult<ActivityCategory_DTO>>> AllEntities(CancellationToken ct = default) =>
        Call<MobileListResult<ActivityCategory_DTO>>(
            () => NewAllEntitiesRequest(), ct);
}
