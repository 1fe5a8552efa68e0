/*
 * Adds an update id and an update-file id to the shared download action. Each update-file subclass
 * can then address a file inside a specific update of its entity.
 */
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Actions.Network;

public abstract class DownloadUpdateFileBase : DownloadFileNetworkAction
{
    /// <summary>
    /// Only subclasses read the update id, but the update-file id is public.
    /// </summary>
    protected long UpdateId { get; }
    public long UpdateFileId { get; }

    protected DownloadUpdateFileBase(
        IFileManager fileManager,
        long entityId,
        long updateId,
        long updateFileId,
        byte[] digest,
        FileManagerType fileType,
        NetworkActionType actionType = NetworkActionType.Interactive
    ) : base(fileManager, entityId, digest, fileType, actionType)
    {
        UpdateId = updateId;
        UpdateFileId = updateFileId;
    }
}
