/*
 * Fetches an SR category attribute's custom-field file or thumbnail using only the file id. The
 * inherited flow then disposes the response and saves the stream.
 */
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Actions.Network;

public sealed class DownloadSrCategoryAttributeCustomFieldFile : DownloadCustomFieldFileBase
{
    /// <summary>
    /// No entity id is needed here, so 0 satisfies the base constructor.
    /// </summary>
    public DownloadSrCategoryAttributeCustomFieldFile(
        IFileManager fileManager,
        long fileId,
        byte[] digest,
        FileManagerType fileType,
        NetworkActionType actionType = NetworkActionType.Interactive
    ) : base(fileManager, 0, fileId, digest, fileType, actionType)
    {
    }

    /// <summary>
    /// File and Thumbnail pick the endpoint. Any other value throws ArgumentOutOfRangeException,
    /// which Execute does not swallow.
    /// </summary>
    protected override Task<HttpResult<Stream>> DownloadAsync(ImmsClient client, CancellationToken ct) =>
        FileType switch
        {
            FileManagerType.File => client.SRCategoryAttribute.FileContent(FileId, ct),
            FileManagerType.Thumbnail => client.SRCategoryAttribute.FileThumbnail(FileId, ct),
            _ => throw new ArgumentOutOfRangeException(FileType.ToString())
        };
}
