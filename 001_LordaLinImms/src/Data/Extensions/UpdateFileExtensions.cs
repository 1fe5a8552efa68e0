/*
 * Maps a stored UpdateFile into the AttachmentModel used by update lists, copying its ids, sync
 * ids, name and metadata. It also records whether a thumbnail for the file already exists in the
 * file manager, looked up by the metadata digest. The two overloads differ only in where that
 * metadata comes from.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Extensions;

/// <summary>
/// Stateless mapping helpers that read the file manager and never write to it.
/// </summary>
public static class UpdateFileExtensions
{
    /// <summary>
    /// Takes both the model's metadata and the thumbnail lookup digest from updateFile.MetaData.
    /// </summary>
    public static BaseUpdateListModel.AttachmentModel ToAttachmentModel(
        this UpdateFile updateFile,
        IFileManager fileManager,
        UpdateEntityType updateEntityType,
        long? entitySyncId,
        long? updateSyncId
    )
    {
        // The thumbnail check calls fileManager.Exists on every mapping, so mapping a list
        // performs one lookup per file.
        return new BaseUpdateListModel.AttachmentModel
        {
            UpdateEntityType = updateEntityType,
            Id = updateFile.Id,
            EntitySyncId = entitySyncId,
            UpdateSyncId = updateSyncId,
            UpdateFileSyncId = updateFile.SyncId,
            FileMetaData = updateFile.MetaData,
            FileName = updateFile.FileName,
            IsThumbnailDownloaded = fileManager.Exists(FileManagerType.Thumbnail, updateFile.MetaData.Digest)
        };
    }
    
    /// <summary>
    /// Uses the supplied fileMetaData in place of updateFile.MetaData for both the model and the
    /// thumbnail lookup.
    /// </summary>
    public static BaseUpdateListModel.AttachmentModel ToAttachmentModel(
        this UpdateFile updateFile,
        IFileManager fileManager,
        UpdateEntityType updateEntityType,
        long? entitySyncId,
        FileMetaData fileMetaData,
        long? updateSyncId
    )
    {
        // The digest comes from fileMetaData, so the thumbnail flag matches the metadata passed
        // in, not the metadata stored on the file.
        return new BaseUpdateListModel.AttachmentModel
        {
            UpdateEntityType = updateEntityType,
            Id = updateFile.Id,
            EntitySyncId = entitySyncId,
            UpdateSyncId = updateSyncId,
            UpdateFileSyncId = updateFile.SyncId,
            FileMetaData = fileMetaData,
            FileName = updateFile.FileName,
            IsThumbnailDownloaded = fileManager.Exists(FileManagerType.Thumbnail, fileMetaData.Digest)
        };
    }
}
