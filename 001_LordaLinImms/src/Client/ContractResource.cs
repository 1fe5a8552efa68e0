/*
 * Provides two GET reads under BaseUri through the inherited Call. One is a parameterless list of
 * Contract_DTO records. The other is a query on Contract/SR whose reply items are SR_MDTO. Each
 * public method passes its New method to the base class as a request factory.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using static System.FormattableString;

namespace LordaLin.Imms.Client
{
    public sealed class ContractResource : RestResource
    {
        internal ContractResource(ImmsClient client) : base(client) { }

        public HttpRequestMessage NewAllEntitiesRequest()
        {
            var uri = new Uri(Client.BaseUri, Invariant($"Contract"));

            return new HttpRequestMessage(HttpMethod.Get, uri)
                {
                };
        }
        public Task<HttpResult<MobileListResult<Contract_DTO>>> AllEntities(CancellationToken ct = default)
            => Call<MobileListResult<Contract_DTO>>(() => NewAllEntitiesRequest(), ct);


        /// <summary>
        /// Takes a set of contract ids, not a single id, and reads Contract/SR instead of a
        /// Contract path with an id. dueDate and updatedAfter are nullable and passed to the query
        /// builder as given. Every parameter is required, and no cache header is set.
        /// </summary>
        public HttpRequestMessage NewEntityByIdRequest(ISet<long> contractIds, long? dueDate, long? updatedAfter, ISet<string> metadataLastModified, bool skipDependencies)
        {
            var uri = new UriBuilder(new Uri(Client.BaseUri, $"Contract/SR"));
            var queryBuilder = new HttpQueryBuilder();
            queryBuilder.Add("contractIds", contractIds);
            queryBuilder.Add("dueDate", dueDate);
            queryBuilder.Add("updatedAfter", updatedAfter);
            queryBuilder.Add("metadataLastModified", metadataLastModified);
            queryBuilder.Add("skipDependencies", skipDependencies);
            uri.Query = queryBuilder.ToString();
            var requestUri = uri.Uri;

            return new HttpRequestMessage(HttpMethod.Get, requestUri)
                {
                };
        }
        public Task<HttpResult<MobileListResult<SR_MDTO>>> EntityById(ISet<long> contractIds, long? dueDate, long? updatedAfter, ISet<string> metadataLastModified, bool skipDependencies, CancellationToken ct = default)
            => Call<MobileListResult<SR_MDTO>>(() => NewEntityByIdRequest(contractIds, dueDate, updatedAfter, metadataLastModified, skipDependencies), ct);


    }
}
