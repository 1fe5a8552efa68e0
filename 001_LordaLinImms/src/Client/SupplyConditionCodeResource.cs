/*
 * Provides the parameterless SupplyConditionCode GET under the client's base address.
 * NewAllEntitiesRequest resolves the relative path, and AllEntities passes that method to the
 * inherited Call as a factory, which yields a list of SupplyConditionCode_DTO.
 */
namespace LordaLin.Imms.Client;

public sealed class SupplyConditionCodeResource : RestResource
{
    internal SupplyConditionCodeResource(ImmsClient client) : base(client)
    {
    }

    /// <summary>
    ///  GET: [org]/SupplyConditionCode -> MobileListResult_of_SupplyConditionCode_DTO
    /// </summary>
    public HttpRequestMessage NewAllEntitiesRequest()
    {
        Uri uri = new Uri(Client.BaseUri, $"SupplyConditionCode");

        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/SupplyConditionCode -> MobileListResult_of_SupplyConditionCode_DTO
    /// </summary>
    public Task<HttpResult<MobileListResult<SupplyConditionCode_DTO>>> AllEntities(CancellationToken ct = default)
    {
        return Call<MobileListResult<SupplyConditionCode_DTO>>(() => NewAllEntitiesRequest(), ct);
    }
}
