/*
 * Wraps a single GET with no parameters on the AssetTypeAttributeStateBehavior path under BaseUri.
 * The reply is read through the inherited Call as a MobileListResult of
 * AssetTypeAttributeStateBehavior_DTO, with the New method passed in as a request factory.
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
    public sealed class AssetTypeAttributeStateBehaviorResource : RestResource
    {
        internal AssetTypeAttributeStateBehaviorResource(ImmsClient client) : base(client) { }

        public HttpRequestMessage NewAllEntitiesRequest()
        {
            var uri = new Uri(Client.BaseUri, Invariant($"AssetTypeAttributeStateBehavior"));

            return new HttpRequestMessage(HttpMethod.Get, uri)
                {
                };
        }
        public Task<HttpResult<MobileListResult<AssetTypeAttributeStateBehavior_DTO>>> AllEntities(CancellationToken ct = default)
            => Call<MobileListResult<AssetTypeAttributeStateBehavior_DTO>>(() => NewAllEntitiesRequest(), ct);


    }
}
