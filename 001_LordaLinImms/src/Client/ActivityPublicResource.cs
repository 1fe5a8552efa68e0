/*
 * Searches activities: NewEntitiesRequest builds a POST to public/activities/search carrying the
 * filters as JSON content, and Entities runs it through CallVoid.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

#nullable enable

public sealed class ActivityPublicResource : RestResource
{
    internal ActivityPublicResource(ImmsClient client) : base(client) { }

    public HttpRequestMessage NewEntitiesRequest(ActivityFilters_PIDTO body)
    {
        Uri uri = new Uri(Client.BaseUri, $"public/activities/search");
        return new HttpRequestMessage(HttpMethod.Post, uri)
        {
            Content = NewJsonContent(body),
        };
    }

    /// <summary>
    /// Unlike the asset search, this returns HttpResult&lt;string&gt; rather than a typed DTO.
    /// </summary>
    public Task<HttpResult<string>> Entities(ActivityFilters_PIDTO body, CancellationToken ct = default) =>
        CallVoid(
            () => NewEntitiesRequest(body), ct);
}
