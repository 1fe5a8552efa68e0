/*
 * Base class for managers that, after a server snapshot update, find the files newly added for the
 * current user and build thumbnails for image files that lack one. CreateThumbnails runs a lookup
 * action against the supplied data context, keeps the images that FileManager reports without a
 * thumbnail, and passes them to a thumbnail action. HasUserSession.UserSession must be set before
 * CreateThumbnails is called.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

/// <summary>
///     Base class for managers that process entity actions and server update snapshots.
/// </summary>
public abstract class EntityActionManager
{
    protected readonly IDataActionExecutor DataActionExecutor;

    protected readonly IEventBus EventBus;

    protected readonly IFileManager FileManager;

    protected readonly ILogger Logger;

    protected readonly IHasUserSession HasUserSession;

    protected readonly IServerUpdateSnapshotProcessor ServerUpdateSnapshotProcessor;

    protected EntityActionManager(IDataActionExecutor dataActionExecutor,
        IFileManager fileManager,
        IHasUserSession hasUserSession,
        IServerUpdateSnapshotProcessor serverUpdateSnapshotProcessor,
        IEventBus eventBus)
    {
        // GetType() returns the concrete subclass, so log entries carry the derived manager's name
        // rather than this base class.
        Logger = Logging.GetLogger(GetType());
        DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        FileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        ServerUpdateSnapshotProcessor = serverUpdateSnapshotProcessor ?? throw new ArgumentNullException(nameof(serverUpdateSnapshotProcessor));
        EventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
    }

    /// <summary>
    ///     Creates a thumbnail for each new image file that does not have one yet.
    /// </summary>
    /// <param name="dc">The data context.</param>
    /// <param name="snapshotUpdates">The snapshot updates.</param>
    /// <param name="ct">The cancellation token.</param>
    protected async Task CreateThumbnails(DataContext dc, ISet<EntityUpdateRecord> snapshotUpdates,
        CancellationToken ct)
    {
        // The null-forgiving operator means a missing session throws NullReferenceException here;
        // the session's user id scopes which new files the lookup returns.
        var newFiles = await new GetNewFilesForUpdateFromSnapshotAction(snapshotUpdates)
        {
            UserSyncId = HasUserSession.UserSession!.UserId,
        }.Execute(dc, ct);

        var filesWithoutThumbnails = GetImageFilesWithoutThumbnails(newFiles);
        // When nothing qualifies, the method returns early and no thumbnail action is created.
        if (!filesWithoutThumbnails.Any())
            return;

        // Only the cancellation token is passed on; the thumbnail action does not receive the data
        // context.
        await new CreateThumbnailAction(filesWithoutThumbnails, FileManager, EventBus).Execute(ct);
    }

    private FileMetaData[] GetImageFilesWithoutThumbnails(IEnumerable<FileMetaData> files)
    {
        // The thumbnail check is by digest, so two files with the same digest both pass and are
        // both handed to the action.
        return files.Where(f => f.FileType() == LordaLin.Imms.Data.Extensions.FileType.Image
                                && !FileManager.Exists(FileManagerType.Thumbnail, f.Digest))
            .ToArray();
    }
}
