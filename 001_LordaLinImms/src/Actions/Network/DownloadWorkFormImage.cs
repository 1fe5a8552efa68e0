/*
 * Downloads a work form image for a DeviceTask or PmTask, taking the image id, digest and owning
 * entity type from a display model. The image id becomes EntityId. DownloadAsync pairs it with the
 * model's task id for the matching task endpoint, and the inherited flow saves the result as a
 * File.
 */
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Actions.Network;

public sealed class DownloadWorkFormImage : DownloadFileNetworkAction
{
    /// <summary>
    /// Kept so DownloadAsync can read the entity type and task id at request time.
    /// </summary>
    private readonly WorkFormImageDisplayModel workFormImageDisplayModel;

    /// <summary>
    /// The model is dereferenced in the base call, so a null model throws NullReferenceException
    /// before the constructor body runs.
    /// </summary>
    public DownloadWorkFormImage(
        IFileManager fileManager,
        WorkFormImageDisplayModel workFormImageDisplayModel,
        NetworkActionType actionType = NetworkActionType.Interactive
    ) : base(
        fileManager,
        workFormImageDisplayModel.WorkFormImageId,
        workFormImageDisplayModel.Digest,
        FileManagerType.File,
        actionType
    )
    {
        this.workFormImageDisplayModel = workFormImageDisplayModel;
    }

    /// <summary>
    /// DeviceTask and PmTask each call their own image endpoint with the task id first and the
    /// image id second. Any value outside the named enum cases throws ArgumentOutOfRangeException.
    /// </summary>
    protected override Task<HttpResult<Stream>> DownloadAsync(ImmsClient client, CancellationToken ct) =>
        workFormImageDisplayModel.EntityType switch
        {
            WorkFormImageAssociatedEntity.DeviceTask =>
                client.DeviceTask.ImageContent(workFormImageDisplayModel.TaskId, EntityId, ct),
            WorkFormImageAssociatedEntity.PmTask =>
                client.PMTask.ImageContent(workFormImageDisplayModel.TaskId, EntityId, ct),
            WorkFormImageAssociatedEntity.SrFormTask => throw new NotImplementedException("SrFormTask"),
            WorkFormImageAssociatedEntity.WtFormTask => throw new NotImplementedException("WtFormTask"),
            _ => throw new ArgumentOutOfRangeException(
                nameof(workFormImageDisplayModel.EntityType),
                workFormImageDisplayModel.EntityType,
                null
            )
        };
}
