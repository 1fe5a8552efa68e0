/*
 * Adds a file id to the shared download action so each custom-field subclass can pass it to its
 * own file and thumbnail endpoints. Null checks, cancellation and saving all stay in
 * DownloadFileNetworkAction.
 */
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Actions.Network;

public abstract class DownloadCustomFieldFileBase : DownloadFileNetworkAction
{
    public long FileId { get; }

    protected DownloadCustomFieldFileBase(
        IFileManager fileManager,
        long entityId,
        long fileId,
        byte[] digest,
        FileManagerType fileType,
        NetworkActionType actionType = NetworkActionType.Interactive
    ) : base(fileManager, entityId, digest, fileType, actionType)
    {
        FileId = fileId;
    }
}
