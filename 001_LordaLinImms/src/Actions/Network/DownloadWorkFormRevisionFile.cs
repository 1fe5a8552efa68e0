/*
 * Fetches a work form revision's file by the entity id passed in and saves it under the digest.
 * The type is fixed to File, so no thumbnail endpoint is used.
 */
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Actions.Network;

public sealed class DownloadWorkFormRevisionFile : DownloadFileNetworkAction
{
    public DownloadWorkFormRevisionFile(
        IFileManager fileManager,
        long entityId,
        byte[] digest,
        NetworkActionType actionType = NetworkActionType.Interactive
    ) : base(fileManager, entityId, digest, FileManagerType.File, actionType)
    {
    }

    /// <summary>
    /// EntityId is the only key this endpoint receives.
    /// </summary>
    protected override Task<HttpResult<Stream>> DownloadAsync(ImmsClient client, CancellationToken ct) =>
        client.WorkFormRevision.FileContent(EntityId, ct);
}
