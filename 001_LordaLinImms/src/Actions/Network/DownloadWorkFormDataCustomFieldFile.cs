/*
 * Fetches a custom-field file or thumbnail of one work form data record by record id and file id.
 * The inherited flow disposes the response and saves it under Digest.
 */
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Actions.Network;

public sealed class DownloadWorkFormDataCustomFieldFile : DownloadCustomFieldFileBase
{
    public DownloadWorkFormDataCustomFieldFile(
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
    /// Only File and Thumbnail map to an endpoint. Other values throw ArgumentOutOfRangeException
    /// before any request, and Execute lets it pass.
    /// </summary>
    protected override Task<HttpResult<Stream>> DownloadAsync(ImmsClient client, CancellationToken ct) =>
        FileType switch
        {
            FileManagerType.File => client.WorkFormData.FileContent(EntityId, FileId, ct),
            FileManagerType.Thumbnail => client.WorkFormData.FileThumbnail(EntityId, FileId, ct),
            _ => throw new ArgumentOutOfRangeException(FileType.ToString())
        };
}
