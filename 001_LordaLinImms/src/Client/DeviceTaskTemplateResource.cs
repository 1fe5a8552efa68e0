/*
 * Fetches device task templates for a set of contracts. NewAllEntitiesRequest puts the contract
 * ids in the query of a GET to DeviceTaskTemplate, and AllEntities passes that builder to Call.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace LordaLin.Imms.Client;

public sealed class DeviceTaskTemplateResource : RestResource
{
    internal DeviceTaskTemplateResource(ImmsClient client) : base(client)
    {
    }

    #region AllEntities

    /// <summary>
    /// The whole ISet goes to one Add call under the name contractId. Set semantics keep duplicate
    /// ids out of the query.
    /// </summary>
    public HttpRequestMessage NewAllEntitiesRequest(ISet<long> contractId)
    {
        HttpQueryBuilder queryBuilder = new();
        queryBuilder.Add("contractId", contractId);
        UriBuilder builder = new(new Uri(Client.BaseUri, $"DeviceTaskTemplate"));
        builder.Query = queryBuilder.ToString();
        Uri requestUri = builder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, requestUri);
    }

    public async Task<HttpResult<MobileListResult<DeviceTaskTemplate_DTO>>> AllEntities(ISet<long> contractId, CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeviceTaskTemplate_DTO>>(() => NewAllEntitiesRequest(contractId), ct);
    }
    #endregion
}
