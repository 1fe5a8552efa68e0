/*
 * Wraps a single GET with no parameters on the AssetStateMachine path, resolved against the
 * client's BaseUri. The reply is read through the inherited Call as a MobileListResult of
 * AssetStateMachine_DTO, and the New method builds the message that the wrapper passes as a
 * factory.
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
    public sealed class AssetStateMachineResource : RestResource
    {
        internal AssetStateMachineResource(ImmsClient client) : base(client) { }

        public HttpRequestMessage NewAllEntitiesRequest()
        {
            var uri = new Uri(Client.BaseUri, Invariant($"AssetStateMachine"));

            return new HttpRequestMessage(HttpMethod.Get, uri)
                {
                };
        }
        public Task<HttpResult<MobileListResult<AssetStateMachine_DTO>>> AllEntities(CancellationToken ct = default)
            => Call<MobileListResult<AssetStateMachine_DTO>>(() => NewAllEntitiesRequest(), ct);


    }
}
