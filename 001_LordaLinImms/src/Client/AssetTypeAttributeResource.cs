/*
 * Reads AssetTypeAttribute records as a MobileListResult through the inherited Call, and fetches
 * the content and thumbnail of one attribute by id through Download. All paths are resolved
 * against the client's BaseUri. Each public call passes its New method to the base class as a
 * factory.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using static System.FormattableString;

namespace LordaLin.Imms.Client
{
    public sealed class AssetTypeAttributeResource : RestResource
    {
        internal AssetTypeAttributeResource(ImmsClient client) : base(client) { }

        public HttpRequestMessage NewAllEntitiesRequest()
        {
            var uri = new Uri(Client.BaseUri, Invariant($"AssetTypeAttribute"));

            return new HttpRequestMessage(HttpMethod.Get, uri)
                {
                };
        }
        public Task<HttpResult<MobileListResult<AssetTypeAttribute_DTO>>> AllEntities(CancellationToken ct = default)
            => Call<MobileListResult<AssetTypeAttribute_DTO>>(() => NewAllEntitiesRequest(), ct);


        public HttpRequestMessage NewFileContentRequest(long id)
        {
            // The id is formatted with invariant culture and escaped into the path, so id 12 gives
            // "AssetTypeAttribute/12/content". Unlike the asset routes, no separate file id is
            // used.
            var uri = new Uri(Client.BaseUri, Invariant($"AssetTypeAttribute/{Uri.EscapeDataString(Invariant($"{id}"))}/content"));

            return new HttpRequestMessage(HttpMethod.Get, uri)
                {
                };
        }
        /// <summary>
        /// Download hands back the response body as a Stream instead of parsing it.
        /// </summary>
        public Task<HttpResult<Stream>> FileContent(long id, CancellationToken ct = default)
            => Download(() => NewFileContentRequest(id), ct);


        public HttpRequestMessage NewFileThumbnailRequest(long id)
        {
            var uri = new Uri(Client.BaseUri, Invariant($"AssetTypeAttribute/{Uri.EscapeDataString(Invariant($"{id}"))}/thumbnail"));

            return new HttpRequestMessage(HttpMethod.Get, uri)
                {
                };
        }
        public Task<HttpResult<Stream>> FileThumbnail(long id, CancellationToken ct = default)
            => Download(() => NewFileThumbnailRequest(id), ct);


    }
}
