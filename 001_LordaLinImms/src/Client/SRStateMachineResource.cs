/*
 * Wraps the parameterless SRStateMachine GET under the client's base address:
 * NewAllEntitiesRequest builds the message, and AllEntities hands that builder to the inherited
 * Call as a factory, which yields a typed list of SRStateMachine_DTO.
 */
namespace LordaLin.Imms.Client;

public sealed class SRStateMachineResource : RestResource
{
    internal SRStateMachineResource(ImmsClient client) : base(client)
    {
    }

    /// <summary>
    ///  GET: [org]/SRStateMachine -> MobileListResult_of_SRStateMachine_DTO
    /// </summary>
    public HttpRequestMessage NewAllEntitiesRequest()
    {
        Uri uri = new Uri(Client.BaseUri, $"SRStateMachine");

        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/SRStateMachine -> MobileListResult_of_SRStateMachine_DTO
    /// </summary>
    public Task<HttpResult<MobileListResult<SRStateMachine_DTO>>> AllEntities(CancellationToken ct = default)
    {
        return Call<MobileListResult<SRStateMachine_DTO>>(() => NewAllEntitiesRequest(), ct);
    }
}
