/*
 * Fetches every disposal condition code as one list. NewAllEntitiesRequest builds a GET without a
 * body for the DisposalConditionCode route, and AllEntities passes that builder and the
 * cancellation token to the inherited Call.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

public sealed class DisposalConditionCodeResource : RestResource
{
    internal DisposalConditionCodeResource(ImmsClient client) : base(client)
    {
    }

    #region AllEntities

    public HttpRequestMessage NewAllEntitiesRequest()
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DisposalConditionCode");
        return new HttpRequestMessage(HttpMethod.Get, requestUri);
    }

    public async Task<HttpResult<MobileListResult<DisposalConditionCode_DTO>>> AllEntities(CancellationToken ct = default)
    {
        return await Call<MobileListResult<DisposalConditionCode_DTO>>(() => NewAllEntitiesRequest(), ct);
    }
    #endregion
}
