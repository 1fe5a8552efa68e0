/*
 * Wraps a single GET with no parameters on the AssetType path under BaseUri. The wrapper passes
 * the builder to the inherited Call as a factory and reads the reply as a MobileListResult of
 * AssetType_DTO.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using static System.FormattableString;

namespace LordaLin.Imms.Client
{
    public sealed class AssetTypeResource : RestResource
    {
        internal AssetTypeResource(ImmsClient client) : base(client) { }

        public HttpRequestMessage NewAllEntitiesRequest()
        {
            var uri = new Uri(Client.BaseUri, Invariant($"AssetType"));

            return new HttpRequestMessage(HttpMethod.Get, uri)
                {
                };
        }
        public Task<HttpResult<MobileListResult<AssetType_DTO>>> AllEntities(CancellationToken ct = default)
            => Call<MobileListResult<AssetType_DTO>>(() => NewAllEntitiesRequest(), ct);


    }
}
