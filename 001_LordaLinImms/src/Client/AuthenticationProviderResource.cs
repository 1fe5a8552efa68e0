/*
 * Wraps a single GET with no parameters on the AuthenticationProvider path under BaseUri. The
 * wrapper passes the builder to the inherited Call as a factory and reads the reply as a
 * MobileListResult of AuthenticationProvider_DTO.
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
    public sealed class AuthenticationProviderResource : RestResource
    {
        internal AuthenticationProviderResource(ImmsClient client) : base(client) { }

        public HttpRequestMessage NewAllEntitiesRequest()
        {
            var uri = new Uri(Client.BaseUri, Invariant($"AuthenticationProvider"));

            return new HttpRequestMessage(HttpMethod.Get, uri)
                {
                };
        }
        public Task<HttpResult<MobileListResult<AuthenticationProvider_DTO>>> AllEntities(CancellationToken ct = default)
            => Call<MobileListResult<AuthenticationProvider_DTO>>(() => NewAllEntitiesRequest(), ct);


    }
}
