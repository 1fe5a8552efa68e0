/*
 * Wraps a single GET with no parameters on the DeviceAttribute path under BaseUri. The wrapper
 * passes the builder to the inherited Call as a factory and reads the reply as a MobileListResult
 * of DeviceAttribute_MDTO.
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
    public sealed class DeviceAttributeResource : RestResource
    {
        internal DeviceAttributeResource(ImmsClient client) : base(client) { }

        public HttpRequestMessage NewAllEntitiesRequest()
        {
            var uri = new Uri(Client.BaseUri, Invariant($"DeviceAttribute"));

            return new HttpRequestMessage(HttpMethod.Get, uri)
                {
                };
        }
        public Task<HttpResult<MobileListResult<DeviceAttribute_MDTO>>> AllEntities(CancellationToken ct = default)
            => Call<MobileListResult<DeviceAttribute_MDTO>>(() => NewAllEntitiesRequest(), ct);


    }
}
