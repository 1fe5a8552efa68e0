/*
 * Fetches a file or thumbnail attached to a device update, addressed by device id, update id and
 * update-file id. DownloadUpdateFileBase holds the ids, and the shared flow saves the result.
 */
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Actions.Network;

public sealed class DownloadDeviceUpdateFile : DownloadUpdateFileBase
{
    public DownloadDeviceUpdateFile(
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
    /// Both endpoints get the three ids in the same order. A FileType other than File or Thumbnail
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    protected override Task<HttpResult<Stream>> DownloadAsync(ImmsClient client, CancellationToken ct) =>
        FileType switch
        {
            FileManagerType.File => client.Device.FileContent(EntityId, UpdateId, UpdateFileId, ct),
            FileManagerType.Thumbnail => client.Device.FileThumbnail(EntityId, UpdateId, UpdateFileId, ct),
            _ => throw new ArgumentOutOfRangeException(FileType.ToString())
        };
}
