/*
 * Sends a contract search as a POST to public/contracts/search under BaseUri, with the
 * ContractFilters_PIDTO filter serialized as the JSON body. The reply is read through the
 * inherited Call as a ContractList_PDTO, not as a MobileListResult.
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
    public sealed class ContractPublicResource : RestResource
    {
        internal ContractPublicResource(ImmsClient client) : base(client) { }

        public HttpRequestMessage NewEntitiesRequest(ContractFilters_PIDTO body)
        {
            var uri = new Uri(Client.BaseUri, Invariant($"public/contracts/search"));

            return new HttpRequestMessage(HttpMethod.Post, uri)
                {
                    Content = NewJsonContent(body),
                };
        }
        public Task<HttpResult<ContractList_PDTO>> Entities(ContractFilters_PIDTO body, CancellationToken ct = default)
            => Call<ContractList_PDTO>(() => NewEntitiesRequest(body), ct);


    }
}
