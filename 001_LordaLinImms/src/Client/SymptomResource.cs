/*
 * Issues a parameterless GET for Symptom relative to the client's base address; AllEntities defers
 * to the inherited Call, and NewAllEntitiesRequest supplies a new message each time that factory
 * is invoked.
 */
namespace LordaLin.Imms.Client;

public sealed class SymptomResource : RestResource
{
    internal SymptomResource(ImmsClient client) : base(client)
    {
    }

    /// <summary>
    ///  GET: [org]/Symptom -> MobileListResult_of_Symptom_DTO
    /// </summary>
    public HttpRequestMessage NewAllEntitiesRequest()
    {
        Uri uri = new Uri(Client.BaseUri, $"Symptom");

        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/Symptom -> MobileListResult_of_Symptom_DTO
    /// </summary>
    public Task<HttpResult<MobileListResult<Symptom_DTO>>> AllEntities(CancellationToken ct = default)
    {
        return Call<MobileListResult<Symptom_DTO>>(() => NewAllEntitiesRequest(), ct);
    }
}
