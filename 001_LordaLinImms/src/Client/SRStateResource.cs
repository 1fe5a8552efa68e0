/*
 * Exposes a single parameterless GET on SRState relative to the client's base address; AllEntities
 * passes NewAllEntitiesRequest to the inherited Call as a factory and reads the reply as a list of
 * SRState_MDTO.
 */
namespace LordaLin.Imms.Client;

public sealed class SRStateResource : RestResource
{
    internal SRStateResource(ImmsClient client) : base(client)
    {
    }

    /// <summary>
    ///  GET: [org]/SRState -> MobileListResult_of_MobileSRState
    /// </summary>
    public HttpRequestMessage NewAllEntitiesRequest()
    {
        Uri uri = new Uri(Client.BaseUri, $"SRState");

        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/SRState -> MobileListResult_of_MobileSRState
    /// </summary>
    public Task<HttpResult<MobileListResult<SRState_MDTO>>> AllEntities(CancellationToken ct = default)
    {
        return Call<MobileListResult<SRState_MDTO>>(() => NewAllEntitiesRequest(), ct);
    }
}
