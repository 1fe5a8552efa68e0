/*
 * Requests a batch PDF export for a single work form data record and saves the first entry of the
 * returned zip archive as a File. Setting IsZippedFileStream makes the inherited flow call
 * ProcessZipAsync instead of saving the response directly. That flow disposes the response once
 * unzipping finishes.
 */
using LordaLin.Imms.Utilities;
using System.IO.Compression;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Actions.Network;

public sealed class DownloadWorkFormDataFileByWorkFormType : DownloadFileNetworkAction
{
    private readonly WorkFormDataType workFormDataType;

    protected override bool IsZippedFileStream => true;

    public DownloadWorkFormDataFileByWorkFormType(
        IFileManager fileManager,
        long entityId,
        byte[] digest,
        WorkFormDataType workFormDataType,
        NetworkActionType actionType = NetworkActionType.Interactive
    ) : base(fileManager, entityId, digest, FileManagerType.File, actionType)
    {
        this.workFormDataType = workFormDataType;
    }

    /// <summary>
    /// The batch holds exactly one element, pairing the stored work form data type with EntityId as
    /// the record id.
    /// </summary>
    protected override Task<HttpResult<Stream>> DownloadAsync(ImmsClient client, CancellationToken ct) =>
        client.WorkFormData.WorkFormDataBatchPdf(new WorkFormDataBatchGet
        {
            Elements =
            [
                new WorkFormDataConfig_MDTO
                {
                    WorkFormDataType = workFormDataType,
                    WorkFormDataId = EntityId
                }
            ]
        }, ct);

    protected override async Task ProcessZipAsync(HttpResult<Stream> result, CancellationToken ct)
    {
        using ZipArchive archive = new(result.Content);

        // Entries after the first one are ignored.
        ZipArchiveEntry? entry = archive.Entries.FirstOrDefault();

        // An empty archive saves nothing and completes without error.
        if (entry is null) return;

        Stream stream = entry.Open();

        // The entry stream is disposed after Save completes, and the archive is disposed after
        // that.
        await using (stream)
            await FileManager.Save(FileType, stream, Digest, ct);
    }
}
