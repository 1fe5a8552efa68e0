/*
 * Builds and sends the HTTP requests for the asset endpoints, with every path resolved against
 * Client.BaseUri. Each endpoint is a pair of methods: a public NewXxxRequest method that only
 * constructs an HttpRequestMessage, and a wrapper that passes a lambda calling it, plus the
 * cancellation token, to the inherited Call or Download. Because the wrapper hands over a factory
 * rather than a finished message, the message is built inside those base methods. A caller can
 * also use a New method alone to get a message to inspect or send. Reads use GET with query
 * strings or path segments, and create and change calls use POST with a JSON body.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using static System.FormattableString;

namespace LordaLin.Imms.Client
{
    public sealed class AssetResource : RestResource
    {
        /// <summary>
        /// Only code in the same assembly can create the resource. The client is passed to the base
        /// class, and its BaseUri is the root of every path below.
        /// </summary>
        internal AssetResource(ImmsClient client) : base(client) { }

        /// <summary>
        /// Query string from contract ids, the updatedAfter date, metadata timestamps and the dependency flag.
        /// HttpQueryBuilder decides how the sets and the bool are written.
        /// </summary>
        public HttpRequestMessage NewAllEntitiesRequest(ISet<long> contractId, ISet<string> metadataLastModified = null, bool skipDependencies = true, bool cacheControl = false, long? updatedAfter = null)
        {
            // The path has no placeholders, so plain interpolation gives the same text that
            // Invariant would. UriBuilder is used because the query is attached afterwards.
            var uri = new UriBuilder(new Uri(Client.BaseUri, $"Asset"));
            var queryBuilder = new HttpQueryBuilder();
            queryBuilder.Add("contractId", contractId);
            queryBuilder.Add("updatedAfter", updatedAfter);
            queryBuilder.Add("metadataLastModified", metadataLastModified);
            queryBuilder.Add("skipDependencies", skipDependencies);
            // Assigning Query replaces any query on the resolved URI, so query parameters on
            // BaseUri do not reach the request.
            uri.Query = queryBuilder.ToString();
            var requestUri = uri.Uri;

            // Headers is get-only, so the nested initializer sets CacheControl on the message's
            // own header collection. true adds Cache-Control: no-cache, and false leaves the
            // header unset.
            return new HttpRequestMessage(HttpMethod.Get, requestUri)
                { Headers = { CacheControl = cacheControl ? new() { NoCache = true } : null } };
        }
        /// <summary>
        /// ct comes before cacheControl and updatedAfter, so a caller who wants to pass those by
        /// position must pass ct first. The lambda forwards them by name because the builder
        /// declares them in a different order.
        /// </summary>
        public Task<HttpResult<MobileListResult<Asset_MDTO>>> AllEntities(ISet<long> contractId, ISet<string> metadataLastModified = null, bool skipDependencies = true, CancellationToken ct = default, bool cacheControl = false, long? updatedAfter = null)
            => Call<MobileListResult<Asset_MDTO>>(() => NewAllEntitiesRequest(contractId, metadataLastModified, skipDependencies, cacheControl: cacheControl, updatedAfter: updatedAfter), ct);


        public HttpRequestMessage NewEntityDeletedRequest(long? updatedAfter, ISet<string> metadataLastModified, bool skipDependencies)
        {
            // Uses the same query names as NewAllEntitiesRequest except contractId, on the
            // Asset/deleted path. Here every parameter is required and no cache header can be set.
            var uri = new UriBuilder(new Uri(Client.BaseUri, $"Asset/deleted"));
            var queryBuilder = new HttpQueryBuilder();
            queryBuilder.Add("updatedAfter", updatedAfter);
            queryBuilder.Add("metadataLastModified", metadataLastModified);
            queryBuilder.Add("skipDependencies", skipDependencies);
            uri.Query = queryBuilder.ToString();
            var requestUri = uri.Uri;

            return new HttpRequestMessage(HttpMethod.Get, requestUri)
                {
                };
        }
        public Task<HttpResult<MobileListResult<Asset_MDTO>>> EntityDeleted(long? updatedAfter, ISet<string> metadataLastModified, bool skipDependencies, CancellationToken ct = default)
            => Call<MobileListResult<Asset_MDTO>>(() => NewEntityDeletedRequest(updatedAfter, metadataLastModified, skipDependencies), ct);


        /// <summary>
        /// Sends only updatedAfter. The wrapper reads the reply as IdListResult instead of a list
        /// of Asset_MDTO records.
        /// </summary>
        public HttpRequestMessage NewEntityDeletedIdsRequest(long? updatedAfter)
        {
            var uri = new UriBuilder(new Uri(Client.BaseUri, $"Asset/deletedIds"));
            var queryBuilder = new HttpQueryBuilder();
            queryBuilder.Add("updatedAfter", updatedAfter);
            uri.Query = queryBuilder.ToString();
            var requestUri = uri.Uri;

            return new HttpRequestMessage(HttpMethod.Get, requestUri)
                {
                };
        }
        public Task<HttpResult<IdListResult>> EntityDeletedIds(long? updatedAfter, CancellationToken ct = default)
            => Call<IdListResult>(() => NewEntityDeletedIdsRequest(updatedAfter), ct);


        /// <summary>
        /// offset and limit are plain ints and are always handed to the query builder, unlike the
        /// nullable updatedAfter of the other builders. searchParams goes through as one string
        /// value.
        /// </summary>
        public HttpRequestMessage NewEntitiesRequest(ISet<long> contractId, string searchParams, int offset, int limit, ISet<string> metadataLastModified, bool skipDependencies)
        {
            var uri = new UriBuilder(new Uri(Client.BaseUri, $"Asset/search"));
            var queryBuilder = new HttpQueryBuilder();
            queryBuilder.Add("contractId", contractId);
            queryBuilder.Add("searchParams", searchParams);
            queryBuilder.Add("offset", offset);
            queryBuilder.Add("limit", limit);
            queryBuilder.Add("metadataLastModified", metadataLastModified);
            queryBuilder.Add("skipDependencies", skipDependencies);
            uri.Query = queryBuilder.ToString();
            var requestUri = uri.Uri;

            return new HttpRequestMessage(HttpMethod.Get, requestUri)
                {
                };
        }
        public Task<HttpResult<MobileListResult<Asset_MDTO>>> Entities(ISet<long> contractId, string searchParams, int offset, int limit, ISet<string> metadataLastModified, bool skipDependencies, CancellationToken ct = default)
            => Call<MobileListResult<Asset_MDTO>>(() => NewEntitiesRequest(contractId, searchParams, offset, limit, metadataLastModified, skipDependencies), ct);


        /// <summary>
        /// Same optional defaults as NewAllEntitiesRequest (no metadata set, skipDependencies
        /// true), but no updatedAfter and no cache header, on the Asset/spare path.
        /// </summary>
        public HttpRequestMessage NewEntitySparesRequest(ISet<long> contractId, ISet<string> metadataLastModified = null, bool skipDependencies = true)
        {
            var uri = new UriBuilder(new Uri(Client.BaseUri, $"Asset/spare"));
            var queryBuilder = new HttpQueryBuilder();
            queryBuilder.Add("contractId", contractId);
            queryBuilder.Add("metadataLastModified", metadataLastModified);
            queryBuilder.Add("skipDependencies", skipDependencies);
            uri.Query = queryBuilder.ToString();
            var requestUri = uri.Uri;

            return new HttpRequestMessage(HttpMethod.Get, requestUri)
                {
                };
        }
        public Task<HttpResult<MobileListResult<Asset_MDTO>>> EntitySpares(ISet<long> contractId, ISet<string> metadataLastModified = null, bool skipDependencies = true, CancellationToken ct = default)
            => Call<MobileListResult<Asset_MDTO>>(() => NewEntitySparesRequest(contractId, metadataLastModified, skipDependencies), ct);


        /// <summary>
        /// The id becomes a path segment. Invariant formats it with invariant culture and
        /// EscapeDataString escapes it, so id 42 gives "Asset/42" and id -5 gives "Asset/-5",
        /// because digits and '-' need no escaping.
        /// </summary>
        public HttpRequestMessage NewEntityByIdRequest(long id, ISet<string> metadataLastModified = null, bool skipDependencies = true, bool cacheControl = false)
        {
            var uri = new UriBuilder(new Uri(Client.BaseUri, Invariant($"Asset/{Uri.EscapeDataString(Invariant($"{id}"))}")));
            var queryBuilder = new HttpQueryBuilder();
            queryBuilder.Add("metadataLastModified", metadataLastModified);
            queryBuilder.Add("skipDependencies", skipDependencies);
            uri.Query = queryBuilder.ToString();
            var requestUri = uri.Uri;

            return new HttpRequestMessage(HttpMethod.Get, requestUri)
                { Headers = { CacheControl = cacheControl ? new() { NoCache = true } : null } };
        }
        /// <summary>
        /// The reply is read as a MobileListResult even though one id is requested. As in
        /// AllEntities, ct comes before cacheControl.
        /// </summary>
        public Task<HttpResult<MobileListResult<Asset_MDTO>>> EntityById(long id, ISet<string> metadataLastModified = null, bool skipDependencies = true, CancellationToken ct = default, bool cacheControl = false)
            => Call<MobileListResult<Asset_MDTO>>(() => NewEntityByIdRequest(id, metadataLastModified, skipDependencies, cacheControl: cacheControl), ct);


        /// <summary>
        /// No query is added, so the whole relative path is built as one string without UriBuilder.
        /// For example, id 42 and fileId 7 give "Asset/42/File/7/content".
        /// </summary>
        public HttpRequestMessage NewFileContentRequest(long id, long fileId)
        {
            var uri = new Uri(Client.BaseUri, Invariant($"Asset/{Uri.EscapeDataString(Invariant($"{id}"))}/File/{Uri.EscapeDataString(Invariant($"{fileId}"))}/content"));

            return new HttpRequestMessage(HttpMethod.Get, uri)
                {
                };
        }
        /// <summary>
        /// Goes through Download instead of Call, so the result holds the response body as a Stream
        /// rather than a parsed object.
        /// </summary>
        public Task<HttpResult<Stream>> FileContent(long id, long fileId, CancellationToken ct = default)
            => Download(() => NewFileContentRequest(id, fileId), ct);


        /// <summary>
        /// Builds the same path as NewFileContentRequest except for the last segment, which is
        /// thumbnail instead of content.
        /// </summary>
        public HttpRequestMessage NewFileThumbnailRequest(long id, long fileId)
        {
            var uri = new Uri(Client.BaseUri, Invariant($"Asset/{Uri.EscapeDataString(Invariant($"{id}"))}/File/{Uri.EscapeDataString(Invariant($"{fileId}"))}/thumbnail"));

            return new HttpRequestMessage(HttpMethod.Get, uri)
                {
                };
        }
        public Task<HttpResult<Stream>> FileThumbnail(long id, long fileId, CancellationToken ct = default)
            => Download(() => NewFileThumbnailRequest(id, fileId), ct);


        /// <summary>
        /// NewJsonContent serializes the body when the request is built. Call runs this factory
        /// again on each attempt, so each attempt serializes body again.
        /// </summary>
        public HttpRequestMessage NewCreateRequest(AssetCreate body)
        {
            // Posts to the collection path itself, the same path that NewAllEntitiesRequest reads
            // with GET. Only the HTTP method tells the two apart.
            var uri = new Uri(Client.BaseUri, Invariant($"Asset"));

            return new HttpRequestMessage(HttpMethod.Post, uri)
                {
                    Content = NewJsonContent(body),
                };
        }
        public Task<HttpResult<MobileListResult<Asset_MDTO>>> Create(AssetCreate body, CancellationToken ct = default)
            => Call<MobileListResult<Asset_MDTO>>(() => NewCreateRequest(body), ct);


        /// <summary>
        /// The ids are sent in the JSON body of a POST, not in the query string that the GET
        /// builders use.
        /// </summary>
        public HttpRequestMessage NewAssetsRequest(AssetIdsData_Dto body)
        {
            var uri = new Uri(Client.BaseUri, Invariant($"Asset/assets"));

            return new HttpRequestMessage(HttpMethod.Post, uri)
                {
                    Content = NewJsonContent(body),
                };
        }
        public Task<HttpResult<MobileListResult<Asset_MDTO>>> Assets(AssetIdsData_Dto body, CancellationToken ct = default)
            => Call<MobileListResult<Asset_MDTO>>(() => NewAssetsRequest(body), ct);


        /// <summary>
        /// Edit posts to the bare path Asset/{id}, while Confirm, Transit and Update below post to
        /// that path plus one extra segment. All four use POST.
        /// </summary>
        public HttpRequestMessage NewEditRequest(long id, AssetEdit body)
        {
            var uri = new Uri(Client.BaseUri, Invariant($"Asset/{Uri.EscapeDataString(Invariant($"{id}"))}"));

            return new HttpRequestMessage(HttpMethod.Post, uri)
                {
                    Content = NewJsonContent(body),
                };
        }
        public Task<HttpResult<MobileListResult<Asset_MDTO>>> Edit(long id, AssetEdit body, CancellationToken ct = default)
            => Call<MobileListResult<Asset_MDTO>>(() => NewEditRequest(id, body), ct);


        public HttpRequestMessage NewConfirmRequest(long id, AssetConfirm body)
        {
            var uri = new Uri(Client.BaseUri, Invariant($"Asset/{Uri.EscapeDataString(Invariant($"{id}"))}/confirm"));

            return new HttpRequestMessage(HttpMethod.Post, uri)
                {
                    Content = NewJsonContent(body),
                };
        }
        public Task<HttpResult<MobileListResult<Asset_MDTO>>> Confirm(long id, AssetConfirm body, CancellationToken ct = default)
            => Call<MobileListResult<Asset_MDTO>>(() => NewConfirmRequest(id, body), ct);


        public HttpRequestMessage NewTransitRequest(long id, AssetTransit body)
        {
            var uri = new Uri(Client.BaseUri, Invariant($"Asset/{Uri.EscapeDataString(Invariant($"{id}"))}/transit"));

            return new HttpRequestMessage(HttpMethod.Post, uri)
                {
                    Content = NewJsonContent(body),
                };
        }
        /// <summary>
        /// As with the reads, the reply is read as MobileListResult&lt;Asset_MDTO&gt;.
        /// </summary>
        public Task<HttpResult<MobileListResult<Asset_MDTO>>> Transit(long id, AssetTransit body, CancellationToken ct = default)
            => Call<MobileListResult<Asset_MDTO>>(() => NewTransitRequest(id, body), ct);


        public HttpRequestMessage NewUpdateRequest(long id, AssetUpdate body)
        {
            var uri = new Uri(Client.BaseUri, Invariant($"Asset/{Uri.EscapeDataString(Invariant($"{id}"))}/update"));

            return new HttpRequestMessage(HttpMethod.Post, uri)
                {
                    Content = NewJsonContent(body),
                };
        }
        public Task<HttpResult<MobileListResult<Asset_MDTO>>> Update(long id, AssetUpdate body, CancellationToken ct = default)
            => Call<MobileListResult<Asset_MDTO>>(() => NewUpdateRequest(id, body), ct);


    }
}
