/*
 * Decides whether asset-related snapshots may be queued, by registering one handler per snapshot
 * type with the base processor. Create-asset snapshots are always allowed without any lookup.
 * Confirm, edit, asset-update and asset-transit snapshots go to the base ProcessSnapshot, each
 * with a selector returning the asset id from the snapshot's action entity. The overridden
 * properties and EntityExistsLocally supply Asset-specific resource texts and the local existence
 * check to the base class.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Actions.Queue.SnapshotProcessors
{
    public sealed class AssetSnapshotProcessor : BaseSnapshotProcessor
    {
        /// <summary>
        /// typeof(Asset) becomes EntityType, which the create handler reports in its result.
        /// </summary>
        public AssetSnapshotProcessor(IServerUpdateQueueService queueService, IDataActionExecutor dataActionExecutor) :
            base(queueService, dataActionExecutor, typeof(Asset))
        {
            // Handlers are registered after the base constructor has run, because they capture
            // instance methods of this class.
            SetSnapshotHandlers(
                BuildSnapshotHandlers());
        }

        protected override string EntityDoesNotExistLocallyErrorMessage => AppResources.AssetDoesNotExistLocally;

        protected override string EntityCreationFailedOnServerErrorMessage =>
            AppResources.AssetCreationFailedOnServer;

        /// <summary>
        /// Delegates to the inherited generic EntityExitsLocally with Asset as the entity type.
        /// </summary>
        protected override async Task<bool> EntityExistsLocally(long id, DataContext dc, CancellationToken ct) =>
            await EntityExitsLocally<Asset>(id, dc, ct);

        /// <summary>
        /// Each handler casts the snapshot to the type of its key, so a key and its cast must name
        /// the same type. A new asset snapshot type needs an entry here.
        /// </summary>
        private Dictionary<Type, Func<DataContext, IServerUpdateSnapshot, CancellationToken, Task<ServerUpdateSnapshotProcessorResult>>>
            BuildSnapshotHandlers() =>
            new()
            {
                {
                    typeof(ConfirmAssetSnapshot), async (dc, snapshot, ct) =>
                        await ProcessConfirmAssetSnapshot((ConfirmAssetSnapshot)snapshot, dc, ct)
                },
                {
                    typeof(CreateAssetSnapshot),
                    async (_, _, _) =>
                        await Task.FromResult(new ServerUpdateSnapshotProcessorResult(EntityType, CanAddToQueue: true))
                },
                {
                    typeof(EditAssetSnapshot), async (dc, snapshot, ct) =>
                        await ProcessEditAssetSnapshot((EditAssetSnapshot)snapshot, dc, ct)
                },
                {
                    typeof(CreateAssetUpdateSnapshot), async (dc, snapshot, ct) =>
                        await ProcessCreateAssetUpdateSnapshot((CreateAssetUpdateSnapshot)snapshot, dc, ct)
                },
                {
                    typeof(CreateAssetTransitSnapshot), async (dc, snapshot, ct) =>
                        await ProcessCreateAssetTransitSnapshot((CreateAssetTransitSnapshot)snapshot, dc, ct)
                }
            };

        /// <summary>
        /// Each of these four methods passes the same kind of selector, the id of the action's
        /// entity, to the shared base check; they differ only in snapshot type.
        /// </summary>
        private async Task<ServerUpdateSnapshotProcessorResult> ProcessConfirmAssetSnapshot(
            ConfirmAssetSnapshot snapshot, DataContext dc, CancellationToken ct) =>
            await ProcessSnapshot(snapshot, s => s.Action.Entity.Id, dc, ct);

        private async Task<ServerUpdateSnapshotProcessorResult> ProcessEditAssetSnapshot(
            EditAssetSnapshot snapshot, DataContext dc, CancellationToken ct) =>
            await ProcessSnapshot(snapshot, s => s.Action.Entity.Id, dc, ct);

        private async Task<ServerUpdateSnapshotProcessorResult> ProcessCreateAssetUpdateSnapshot(
            CreateAssetUpdateSnapshot snapshot, DataContext dc, CancellationToken ct) =>
            await ProcessSnapshot(snapshot, s => s.Action.Entity.Id, dc, ct);

        private async Task<ServerUpdateSnapshotProcessorResult> ProcessCreateAssetTransitSnapshot(
            CreateAssetTransitSnapshot snapshot, DataContext dc, CancellationToken ct) =>
            await ProcessSnapshot(snapshot, s => s.Action.Entity.Id, dc, ct);
    }
}
