/*
 * Fetches device task set templates for a set of contracts. NewAllEntitiesRequest turns the
 * contract ids into a query on the DeviceTaskSetTemplate route, and AllEntities passes that
 * builder to the inherited Call.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace LordaLin.Imms.Client;

public sealed class DeviceTaskSetTemplateResource : RestResource
{
    internal DeviceTaskSetTemplateResource(ImmsClient client) : base(client)
    {
    }

    #region AllEntities

    /// <summary>
    /// Although the parameter is named in the singular, it is an ISet, so several contract ids,
    /// each at most once, are handed to the query builder under the one name contractId.
    /// </summary>
    public HttpRequestMessage NewAllEntitiesRequest(ISet<long> contractId)
    {
        HttpQueryBuilder queryBuilder = new();
        queryBuilder.Add("contractId", contractId);
        UriBuilder builder = new(new Uri(Client.BaseUri, $"DeviceTaskSetTemplate"));
        builder.Query = queryBuilder.ToString();
        Uri requestUri = builder.Uri;
        return new HttpRequestMessage(HttpMethod.Get, requestUri);
    }

    public async Task<HttpResult<MobileListResult<DeviceTaskSetTemplate_DTO>>> AllEntities(ISet<long> contractId, CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeviceTaskSetTemplate_DTO>>(() => NewAllEntitiesRequest(contractId), ct);
    }
    #endregion
}
