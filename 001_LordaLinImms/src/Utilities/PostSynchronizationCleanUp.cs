/*
 * Runs the cleanup that follows a data synchronization. CleanUpDataAsync first runs contract
 * post-processing, but only for production cell loads. It then purges local data the user may no
 * longer access. Finally, inside a single data action, it removes files marked for deletion,
 * deletes orphan files, data and drawings, saves the last sync time and drops outdated auto-saves.
 * The upload queue digests are read before that data action and passed to the marked-file step, so
 * that files still waiting to upload are not deleted.
 */
using global::LordaLin.Imms.Actions;
using global::LordaLin.Imms.Actions.Queue;
using global::LordaLin.Imms.Data;
using global::LordaLin.Imms.Data.Entities;
using global::LordaLin.Imms.Models;
using global::LordaLin.Imms.Utilities;
using global::LordaLin.Imms.ViewModels;
using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Threading;
using global::System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Utilities;

public sealed class PostSynchronizationCleanUp
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IFileManager fileManager;
    private readonly ILocalSettingManager localSettingManager;
    private readonly IAutoSavePersistenceFacade autoSavePersistence;
    private readonly IHasUserSession hasUserSession;
    private readonly IServerUpdateQueueService serverUpdateQueueService;
    private readonly IViewModelNavigator navigator;
    private readonly IDrawingManager drawingManager;
    private readonly IEventBus eventBus;

    public PostSynchronizationCleanUp(
        IDataActionExecutor dataActionExecutor,
        IFileManager fileManager,
        ILocalSettingManager localSettingManager,
        IAutoSavePersistenceFacade autoSavePersistence,
        IHasUserSession hasUserSession,
        IServerUpdateQueueService serverUpdateQueueService,
        IViewModelNavigator navigator,
        IDrawingManager drawingManager,
        IEventBus eventBus)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.localSettingManager = localSettingManager ?? throw new ArgumentNullException(nameof(localSettingManager));
        this.autoSavePersistence = autoSavePersistence ?? throw new ArgumentNullException(nameof(autoSavePersistence));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.serverUpdateQueueService = serverUpdateQueueService ?? throw new ArgumentNullException(nameof(serverUpdateQueueService));
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.drawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
    }

    /// <summary>
    /// Throws if configuration is null. The steps run strictly in sequence, and the last sync time
    /// is written only after every cleanup step before it in the final data action has finished
    /// without throwing.
    /// </summary>
    public async Task CleanUpDataAsync(DataLoadConfiguration configuration, DateTime lastSync, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        // Custom cleanup for production cell contract loads.
        if (configuration.DataLoaderType is DataLoaderType.ProductionCell)
        {
            await dataActionExecutor
                .Run(async (dc, ct) =>
                {
                    // The processor is created inside the Run lambda so it works on the data
                    // context that the executor supplies, and it reports through the
                    // configuration's progress.
                    var processor = new PostContractLoaderSynchronizationProcessor(navigator, hasUserSession, drawingManager, eventBus, configuration.Progress);
                    await processor.ProcessAsync(dc, ct);
                }, ct);
        }

        // Purge local data that the user is no longer allowed to access.
        var localDataRemover = new LocalDataRemover(navigator, hasUserSession, dataActionExecutor, fileManager, drawingManager, serverUpdateQueueService, eventBus);
        await localDataRemover
            .PurgeDataAsync(ct);

        // Global cleanup after any successful synchronization.
        var uploadQueueDigests = await serverUpdateQueueService.GetUploadQueueFileDigestsAsync(ct);
        // Byte arrays compare by reference by default, so the structural comparer is needed to
        // match digests by content. An empty queue gets a plain empty set.
        var uploadQueueDigestSet = uploadQueueDigests.Count > 0
            ? new HashSet<byte[]>(uploadQueueDigests, StructuralEqualityComparer<byte[]>.Default)
            : new HashSet<byte[]>();

        await dataActionExecutor
            .Run(async (dc, ct) =>
            {
                // Marked files are handled first, using the queue digests captured before this
                // data action began.
                await RemoveFilesMarkedForDeletion(dc, uploadQueueDigestSet, ct);
                await new DeleteOrphanFilesAction(fileManager, serverUpdateQueueService)
                    .Execute(dc, ct);
                await new DeleteOrphanDataAction()
                    .Execute(dc, ct);
                await new DeleteOrphanDrawingsAction(drawingManager)
                    .Execute(dc, ct);
                await localSettingManager
                    .SaveLastSync(dc, lastSync, ct);
                autoSavePersistence
                    .RemoveOutdatedAutoSaves();
            }, ct);
    }

    /// <summary>
    /// The session stores marked digests as base64 strings, while the upload queue holds raw bytes.
    /// Queue digests are therefore converted to base64 before comparing. Marked digests that are
    /// still queued are kept marked. The rest are decoded, and any that file metadata still
    /// references are dropped. Only the remaining files are deleted from the file manager.
    /// </summary>
    private async Task RemoveFilesMarkedForDeletion(DataContext dc, IReadOnlyCollection<byte[]> uploadQueueDigests, CancellationToken ct)
    {
        var filesMarkedForDeletion = hasUserSession.GetFilesDigestsMarkedForDeletion();
        if (filesMarkedForDeletion.Count == 0)
        {
            return;
        }

        // Null queue entries are skipped before Convert.ToBase64String is called on each digest.
        var uploadQueueBase64Digests = uploadQueueDigests.Count > 0
            ? uploadQueueDigests.Where(it => it != null).Select(Convert.ToBase64String).ToHashSet(StringComparer.Ordinal)
            : [];

        // For example, with marked {A, B, C} and queue {B}, the kept set is {B} and the deletion
        // candidates are {A, C}.
        var digestsToKeep = filesMarkedForDeletion
            .Where(uploadQueueBase64Digests.Contains)
            .ToHashSet(StringComparer.Ordinal);

        // Blank strings are dropped before decoding, and the survivors are held in a
        // content-compared byte array set.
        var filesMarkedForDeletionSet = filesMarkedForDeletion
            .Where(it => !string.IsNullOrWhiteSpace(it))
            .Where(it => !uploadQueueBase64Digests.Contains(it))
            .Select(Convert.FromBase64String)
            .ToHashSet(StructuralEqualityComparer<byte[]>.Default);

        // The query returns the digests of candidates that still have metadata rows. Only the
        // Digest column is projected.
        var filesMarkedForDeletionRequested = await dc
            .FindFileMetaDataByDigestsAsync(
                filesMarkedForDeletionSet,
                static q => q.Select(it => it.Digest),
                ct);

        // Continuing the example: if A still has metadata, the set shrinks to {C}, and only C is
        // deleted.
        filesMarkedForDeletionSet.ExceptWith(filesMarkedForDeletionRequested);

        foreach (var digest in filesMarkedForDeletionSet)
        {
            fileManager.Delete(
                FileManagerType.File,
                digest);
        }

        if (digestsToKeep.Count > 0)
        {
            // Queued digests stay marked for a later run. Digests skipped because metadata still
            // referenced them are not kept, and when nothing is kept the marks are cleared
            // entirely.
            hasUserSession.UserSession.Store.Set("FileDigestsMarkedForDeletion", digestsToKeep);
        }
        else
        {
            hasUserSession.ClearFilesDigestsMarkedForDeletion();
        }
    }
}
