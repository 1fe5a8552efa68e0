using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// Shared download flow: fetch a stream from a subclass endpoint, then either save it directly or
/// hand it to ProcessZipAsync.
/// </summary>
public abstract class DownloadFileNetworkAction : AbstractNetworkAction, INetworkAction
{
    protected readonly IFileManager FileManager;
    protected readonly FileManagerType FileType;
    protected long EntityId { get; }

    public byte[] Digest { get; }

    public NetworkActionType ActionType { get; }

    protected DownloadFileNetworkAction(
        IFileManager fileManager,
        long entityId,
        byte[] digest,
        FileManagerType fileType,
        NetworkActionType actionType
    )
    {
        FileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        EntityId = entityId;
        Digest = digest ?? throw new ArgumentNullException(nameof(digest));
        FileType = fileType;
        ActionType = actionType;
    }

    /// <summary>
    /// Subclasses pick the server endpoint; the returned result is disposed by DownloadFileAsync.
    /// </summary>
    protected abstract Task<HttpResult<Stream>> DownloadAsync(ImmsClient client, CancellationToken ct);

    protected virtual bool IsZippedFileStream => false;

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        if (dc is null) throw new ArgumentNullException(nameof(dc));

        if (client is null) throw new ArgumentNullException(nameof(client));

#if MANDATORY_DOWNLOAD_COPY // other version: NetworkActionType has no Mandatory here (Interactive/NonInteractive) and nothing sets it
        // Mandatory downloads let HttpRequestException propagate; every other action type logs and
        // ignores it.
        if (ActionType == NetworkActionType.Mandatory)
        {
            await DownloadFileAsync(client, ct);
            return;
        }
#endif

        try
        {
            await DownloadFileAsync(client, ct);
        }
        catch (HttpRequestException he)
        {
            ExceptionHandler.OnIgnoredException(he);
        }
    }

    /// <summary>
    /// Only called when IsZippedFileStream is true; a subclass that sets it must also override
    /// this, or nothing is saved.
    /// </summary>
    protected virtual Task ProcessZipAsync(HttpResult<Stream> result, CancellationToken ct) => Task.CompletedTask;

    private async Task DownloadFileAsync(ImmsClient client, CancellationToken ct = default)
    {
        using HttpResult<Stream> result = await DownloadAsync(client, ct);

        // Checked before saving so a cancelled download leaves storage untouched.
        ct.ThrowIfCancellationRequested();

        if (IsZippedFileStream)
        {
            await ProcessZipAsync(result, ct);
        }
        else
        {
            await FileManager.Save(FileType, result.Content, Digest, ct);
        }
    }
}
