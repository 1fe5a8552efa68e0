/*
 * Fetches a location's custom-field file or thumbnail by location id and file id. The inherited
 * flow disposes the response and saves the stream under the digest.
 */
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Actions.Network;

public sealed class DownloadLocationCustomFieldFile : DownloadCustomFieldFileBase
{
    public DownloadLocationCustomFieldFile(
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
    /// Only File and Thumbnail reach an endpoint. Any other FileType throws
    /// ArgumentOutOfRangeException, which Execute does not catch.
    /// </summary>
    protected override Task<HttpResult<Stream>> DownloadAsync(ImmsClient client, CancellationToken ct) =>
        FileType switch
        {
            FileManagerType.File => client.Location.FileContent(EntityId, FileId, ct),
            FileManagerType.Thumbnail => client.Location.FileThumbnail(EntityId, FileId, ct),
            _ => throw new ArgumentOutOfRangeException(FileType.ToString())
        };
}
