/*
 * Fetches a device's custom-field file or thumbnail by device id and file id. The base action
 * disposes the response, stops if cancelled, and saves the stream under Digest.
 */
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Actions.Network;

public sealed class DownloadDeviceCustomFieldFile : DownloadCustomFieldFileBase
{
    public DownloadDeviceCustomFieldFile(
        IFileManager fileManager,
        long entityId,
        long fileId,
        byte[] digest,
        FileManagerType fileType,
        NetworkActionType actionType = NetworkActionType.Interactive
    ) : base(fileManager, entityId, fileId, digest, fileType, actionType)
    {
    }

    /// <summary>
    /// Values other than File or Thumbnail throw ArgumentOutOfRangeException before any request is
    /// sent.
    /// </summary>
    protected override Task<HttpResult<Stream>> DownloadAsync(ImmsClient client, CancellationToken ct) =>
        FileType switch
        {
            FileManagerType.File => client.Device.FileContent(EntityId, FileId, ct),
            FileManagerType.Thumbnail => client.Device.FileThumbnail(EntityId, FileId, ct),
            _ => throw new ArgumentOutOfRangeException(FileType.ToString())
        };
}
