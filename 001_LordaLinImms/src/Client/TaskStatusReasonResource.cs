/*
 * Covers the parameterless TaskStatusReason GET. NewAllEntitiesRequest resolves the path against
 * the client's base address, and AllEntities passes it to the inherited Call as a factory to get a
 * list of TaskStatusReason_MDTO.
 */
namespace LordaLin.Imms.Client;

public sealed class TaskStatusReasonResource : RestResource
{
    internal TaskStatusReasonResource(ImmsClient client) : base(client)
    {
    }

    /// <summary>
    ///  GET: [org]/TaskStatusReason -> MobileListResult_of_TaskStatusReason_MDTO
    /// </summary>
    public HttpRequestMessage NewAllEntitiesRequest()
    {
        Uri uri = new Uri(Client.BaseUri, $"TaskStatusReason");

        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    ///  GET: [org]/TaskStatusReason -> MobileListResult_of_TaskStatusReason_MDTO
    /// </summary>
    public Task<HttpResult<MobileListResult<TaskStatusReason_MDTO>>> AllEntities(CancellationToken ct = default)
    {
        return Call<MobileListResult<TaskStatusReason_MDTO>>(() => NewAllEntitiesRequest(), ct);
    }
}
