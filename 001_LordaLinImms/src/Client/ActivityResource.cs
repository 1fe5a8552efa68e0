/*
 * Reads and writes activities over the Activity route. Each operation comes as a pair: a
 * New…Request method that only builds the HttpRequestMessage, and a wrapper that hands a lambda
 * around that builder, with the cancellation token, to the base Call or CallVoid. Reads carry
 * their options in the query string through HttpQueryBuilder, and writes send their body through
 * NewJsonContent. EntityById, Create and the id-based Update all return
 * MobileListResult<Activity_DTO>, a list type even for a single activity.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;

namespace LordaLin.Imms.Client;

#nullable enable

public sealed class ActivityResource : RestResource
{
    internal ActivityResource(ImmsClient client) : base(client) { }

    /// <summary>
    /// dateStart and dateEnd are nullable longs, and skipDependencies is added on every call
    /// whatever its value.
    /// </summary>
    public HttpRequestMessage NewEntitiesRequest(long? dateStart, long? dateEnd, ISet<string> metadataLastModified, bool skipDependencies)
    {
        UriBuilder uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"Activity"));
        var query = new HttpQueryBuilder();
        query.Add("dateStart", dateStart);
        query.Add("dateEnd", dateEnd);
        query.Add("metadataLastModified", metadataLastModified);
        query.Add("skipDependencies", skipDependencies);
        // Setting Query replaces any query string already on BaseUri, so parameters from the base
        // URI do not reach this request.
        uriBuilder.Query = query.ToString();

        Uri uri = uriBuilder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    /// The lambda defers building the message, so each invocation gets a new HttpRequestMessage,
    /// and HttpClient will not send the same message twice.
    /// </summary>
    public Task<HttpResult<MobileListResult<Activity_DTO>>> Entities(long? dateStart, long? dateEnd, ISet<string> metadataLastModified, bool skipDependencies, CancellationToken ct = default) =>
        Call<MobileListResult<Activity_DTO>>(
            () => NewEntitiesRequest(dateStart, dateEnd, metadataLastModified, skipDependencies), ct);


    public HttpRequestMessage NewEntityByIdRequest(long id, ISet<string> metadataLastModified, bool skipDependencies)
    {
        // Invariant formatting keeps the numeric id in the path independent of the current
        // culture.
        UriBuilder uriBuilder = new UriBuilder(new Uri(Client.BaseUri, FormattableString.Invariant($"Activity/{id}")));
        var query = new HttpQueryBuilder();
        query.Add("metadataLastModified", metadataLastModified);
        query.Add("skipDependencies", skipDependencies);
        uriBuilder.Query = query.ToString();

        Uri uri = uriBuilder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    public Task<HttpResult<MobileListResult<Activity_DTO>>> EntityById(long id, ISet<string> metadataLastModified, bool skipDependencies, CancellationToken ct = default) =>
        Call<MobileListResult<Activity_DTO>>(
            () => NewEntityByIdRequest(id, metadataLastModified, skipDependencies), ct);


    public HttpRequestMessage NewCreateRequest(ActivityCreate body)
    {
        Uri uri = new Uri(Client.BaseUri, $"Activity");
        return new HttpRequestMessage(HttpMethod.Post, uri)
        {
            Content = NewJsonContent(body),
        };
    }

    public Task<HttpResult<MobileListResult<Activity_DTO>>> Create(ActivityCreate body, CancellationToken ct = default) =>
        Call<MobileListResult<Activity_DTO>>(
            () => NewCreateRequest(body), ct);


    /// <summary>
    /// A single-activity edit POSTs an ActivityEdit to Activity/{id} and returns the typed list.
    /// The list overload below instead PUTs whole Activity_DTO records to the collection route.
    /// </summary>
    public HttpRequestMessage NewUpdateRequest(long id, ActivityEdit body)
    {
        Uri uri = new Uri(Client.BaseUri, FormattableString.Invariant($"Activity/{id}"));
        return new HttpRequestMessage(HttpMethod.Post, uri)
        {
            Content = NewJsonContent(body),
        };
    }

    public Task<HttpResult<MobileListResult<Activity_DTO>>> Update(long id, ActivityEdit body, CancellationToken ct = default) =>
        Call<MobileListResult<Activity_DTO>>(
            () => NewUpdateRequest(id, body), ct);


    public HttpRequestMessage NewUpdateRequest(IList<Activity_DTO> body)
    {
        Uri uri = new Uri(Client.BaseUri, $"Activity");
        return new HttpRequestMessage(HttpMethod.Put, uri)
        {
            Content = NewJsonContent(body),
        };
    }

    /// <summary>
    /// Bulk update yields only HttpResult&lt;string&gt; through CallVoid, with no typed list.
    /// </summary>
    public Task<HttpResult<string>> Update(IList<Activity_DTO> body, CancellationToken ct = default) =>
        CallVoid(
            () => NewUpdateRequest(body), ct);
}
