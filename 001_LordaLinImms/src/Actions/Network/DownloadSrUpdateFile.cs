/*
 * Fetches a file or thumbnail attached to an SR update, addressed by SR id, update id and
 * update-file id. The shared flow saves it under the digest.
 */
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Actions.Network;

public sealed class DownloadSrUpdateFile : DownloadUpdateFileBase
{
    public DownloadSrUpdateFile(
        IFileManager fileManager,
        long entityId,
        long updateId,
        long updateFileId,
        byte[] digest,
        FileManagerType fileType,
        NetworkActionType actionType = NetworkActionType.Interactive
    ) : base(fileManager, entityId, updateId, updateFileId, digest, fileType, actionType)
    {
    }

    /// <summary>
    /// Both endpoints take the three ids in the same order. Unknown FileType values throw
    /// ArgumentOutOfRangeException, which Execute does not catch.
    /// </summary>
    protected override Task<HttpResult<Stream>> DownloadAsync(ImmsClient client, CancellationToken ct) =>
        FileType switch
        {
            FileManagerType.File => client.SR.FileContent(EntityId, UpdateId, UpdateFileId, ct),
            FileManagerType.Thumbnail => client.SR.FileThumbnail(EntityId, UpdateId, UpdateFileId, ct),
            _ => throw new ArgumentOutOfRangeException(FileType.ToString())
        };
}
