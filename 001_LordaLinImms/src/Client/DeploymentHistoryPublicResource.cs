/*
 * Sends a deployment history search as a POST to public/deployments/search under BaseUri, with the
 * DeploymentHistoryFilters_PIDTO filter serialized as the JSON body. The reply is read through the
 * inherited Call as a DeploymentHistoryList_PDTO.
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
    public sealed class DeploymentHistoryPublicResource : RestResource
    {
        internal DeploymentHistoryPublicResource(ImmsClient client) : base(client) { }

        public HttpRequestMessage NewEntitiesRequest(DeploymentHistoryFilters_PIDTO body)
        {
            var uri = new Uri(Client.BaseUri, Invariant($"public/deployments/search"));

            return new HttpRequestMessage(HttpMethod.Post, uri)
                {
                    Content = NewJsonContent(body),
                };
        }
        public Task<HttpResult<DeploymentHistoryList_PDTO>> Entities(DeploymentHistoryFilters_PIDTO body, CancellationToken ct = default)
            => Call<DeploymentHistoryList_PDTO>(() => NewEntitiesRequest(body), ct);


    }
}
