/*
 * Creates and edits material-usage and miscellaneous-expense records attached to cases, work
 * tickets and task updates, and queues each change for the server. UpdateResourceUsage is the
 * entry point. Inside one DataActionExecutor run it checks the cost against the NTE limit (skipped
 * for disabled models), then routes creates by related object and edits by usage type and related
 * update kind. Every branch hands a local action and a dependency factory to
 * ServerUpdateSnapshotProcessor.ExecuteAndEnqueue, and posts an UpdatesCreatedEvent only when that
 * call returns non-null. Edits of work-ticket usages are first gated by checking that the usage
 * row is synced or still has a queued add job.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using LordaLin.Imms;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using PMTaskUpdate = LordaLin.Imms.Data.Entities.PMTaskUpdate;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Adds UI services for progress and messages, the location service, and the payload serializer to
/// the executor, file manager, session, snapshot processor and event bus held by the base manager.
/// </summary>
public class ResourceUsageActionManager : EntityActionManager, IResourceUsageActionManager
{
    /// <summary>
    /// Shows the progress overlay during creates and edits, and the generic error message when a
    /// caught conflict ends an update.
    /// </summary>
    private readonly IViewModelNavigator navigator;
    /// <summary>
    /// Passed to the case and work-ticket view models when they build the parent update model for a
    /// create.
    /// </summary>
    private readonly IUserLocationService userLocationService;
    /// <summary>
    /// Used only in HasPendingCreateForAsync, to load the snapshot stored in a queued job's
    /// payload.
    /// </summary>
    private readonly IServerUpdateSnapshotSerializer snapshotSerializer;
    /// <summary>
    /// Handed to NteValidator, so any message about an exceeded limit is shown by the validator
    /// itself.
    /// </summary>
    private readonly IMessagePresenter messagePresenter;

    /// <summary>
    /// The four services held here throw ArgumentNullException on null; the rest go to the base
    /// constructor.
    /// </summary>
    public ResourceUsageActionManager(IDataActionExecutor dataActionExecutor, IFileManager fileManager, IEventBus eventBus,
        IViewModelNavigator navigator, IHasUserSession hasUserSession, IUserLocationService userLocationService,
        IServerUpdateSnapshotProcessor serverUpdateSnapshotProcessor, IServerUpdateSnapshotSerializer snapshotSerializer,
        IMessagePresenter messagePresenter)
        : base(dataActionExecutor, fileManager, hasUserSession, serverUpdateSnapshotProcessor, eventBus)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.userLocationService = userLocationService ?? throw new ArgumentNullException(nameof(userLocationService));
        this.snapshotSerializer = snapshotSerializer ?? throw new ArgumentNullException(nameof(snapshotSerializer));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
    }

    /// <summary>
    /// Returns true once the create or edit has run. Returns false when NTE validation fails, the
    /// edit gate refuses, a ServerUpdateSnapshotRejectedException is raised, or a local conflict or
    /// ArgumentOutOfRangeException is caught. Any other exception, including cancellation, reaches
    /// the caller.
    /// </summary>
    public async Task<bool> UpdateResourceUsage(ResourceUsageUpdateModel model, CancellationToken ct = default)
    {
        if (model is null) throw new ArgumentNullException(nameof(model));
        // This check sits outside the try, so a cancelled token throws before any data work
        // starts.
        ct.ThrowIfCancellationRequested();

        try
        {
            // Validation, the edit gate and the write all receive the same DataContext from this
            // single executor run.
            return await DataActionExecutor.Run(async (dc, ct) =>
            {
                // Validate NTE before saving
                if (!model.Disabled)
                {
                    // The case whose NTE limit applies. It may be null and is passed to the
                    // validator unchanged.
                    var caseId = await model.GetRelatedCaseIdAsync(dc, ct);
                    
                    // Build exclusion criteria from resource usage ID
                    var exclusion = model switch
                    {
                        { Type: ResourceUsageModelType.MaterialUsage, ResourceUsageId: not null } => 
                            new NteValidationExclusion { MaterialUsageId = model.ResourceUsageId },
                        { Type: ResourceUsageModelType.MiscellaneousUsage, ResourceUsageId: not null } => 
                            new NteValidationExclusion { MiscellaneousUsageId = model.ResourceUsageId },
                        _ => null
                    };
                    
                    // The exclusion built above carries the existing usage id only when an id is
                    // present, which is the edit case; for creates it is null. isMaterial tells
                    // the validator whether the cost is a material cost.
                    var isMaterial = model.Type == ResourceUsageModelType.MaterialUsage;
                    var isValid = await NteValidator.ValidateNteAsync(dc, HasUserSession, messagePresenter, model.CostAmount, isMaterial, caseId, exclusion, ct);
                    // A failed check ends the run with false before anything is written.
                    if (!isValid)
                    {
                        return false;
                    }
                }

                // Creates skip CanEditResourceUsageAsync. Only edits are gated.
                if (model.IsCreate)
                {
                    await DoCreateResourceUsageAsync(dc, model, ct);
                    return true;
                }
                else
                {
                    // Refuses edits of work-ticket usages whose row is missing, or whose row is
                    // unsynced and has no queued add job.
                    if (!await CanEditResourceUsageAsync(dc, model, ct))
                    {
                        return false;
                    }
                    await DoEditResourceUsageAsync(dc, model, ct);
                    return true;
                }
            }, ct);
        }
        catch (ServerUpdateSnapshotRejectedException)
        {
            // A rejected snapshot is reported as a plain false, with no logging and no message.
            return false;
        }
        catch (Exception e) when (e.IsLocalUpdateConflict() || e is ArgumentOutOfRangeException)
        {
            // Only exceptions that IsLocalUpdateConflict accepts, or ArgumentOutOfRangeException,
            // reach this block. The dispatch methods below throw the latter for unknown types or
            // related updates, so those failures end here too.
            if (model.IsCreate)
            {
                Logger.LogError(e, "Failed to create resource usage");
            }
            else
            {
                Logger.LogError(e, "Failed to update resource usage");
            }
            // The error is tracked as well as logged. Then the generic error message is shown and
            // false is returned.
            CrashHelper.TrackError(e);
            await navigator.NavigateMessage(AppConstants.Strings.ErrorOccurredWhileTryingToCreateAnUpdate, ct: ct);
            return false;
        }
    }

    /// <summary>
    /// Creates are supported only for cases and work tickets. PM task and device task throw
    /// NotSupportedException, which the caller's filter does not catch. Any other value throws
    /// ArgumentOutOfRangeException, which is caught and shown as the generic error.
    /// </summary>
    private Task DoCreateResourceUsageAsync(DataContext dc, ResourceUsageUpdateModel model, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        return model.Related switch
        {
            ResourceUsageUpdateModel.RelatedObject.Case => DoCreateCaseUpdateResourceUsageAsync(dc, model, ct),
            ResourceUsageUpdateModel.RelatedObject.WorkTicket => DoCreateWorkTicketUpdateResourceUsageAsync(dc, model, ct),
            ResourceUsageUpdateModel.RelatedObject.PmTask => throw new NotSupportedException(),
            ResourceUsageUpdateModel.RelatedObject.DeviceTask => throw new NotSupportedException(),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// A usage is created on a case by wrapping it in a new case update whose only resource usage
    /// is this model, and enqueuing that update as a CreateCaseUpdate action.
    /// </summary>
    private async Task DoCreateCaseUpdateResourceUsageAsync(DataContext dc, ResourceUsageUpdateModel model,
        CancellationToken ct)
    {
        // A zero id means no parent case was given, so the method fails before any lookup.
        if (model.RelatedObjectId == 0) throw new InvalidOperationException(nameof(model.RelatedObjectId));

        ct.ThrowIfCancellationRequested();

        // The session's user id is queried as a sync id. A missing user or case throws
        // InvalidOperationException.
        var user = await GetUserAsync(dc, HasUserSession.UserSession.UserId, ct) ?? throw new InvalidOperationException("user");
        var @case = await GetCaseAsync(dc, model.RelatedObjectId, ct) ?? throw new InvalidOperationException("case");

        // The overlay is disposed asynchronously when the method exits, including on an exception.
        await using var pc = await navigator.DisplayProgressAsync(ct: ct);
        
        // Any type other than material shows the miscellaneous-expense text.
        pc.Report(model.Type == ResourceUsageModelType.MaterialUsage
            ? AppResources.CreatingCaseMaterialUsageRecord
            : AppResources.CreatingCaseMiscellaneousExpenseRecord);

        // Builds the full case update model from the loaded case and user. Its resource usage list
        // is replaced on the next line.
        var resourceUsageUpdateModel = await CaseUpdateViewModel.GetCaseUpdateModelAsync(dc, FileManager, @case, transition: null, ct: ct, user: user,  hasUserSession: HasUserSession,
            userLocationService: userLocationService);

        // With a one-element list, the enqueued update carries exactly the usage being created.
        resourceUsageUpdateModel.ResourceUsageUpdateModels = [model];

        // The local action targets the case (EntityId is the case id). A null result skips the
        // notification.
        if (await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreateCaseUpdateServerAction, CreateCaseUpdateSnapshot>(
            dc,
            new CreateCaseUpdateLocalAction(HasUserSession, FileManager)
            {
                UserId = HasUserSession.UserSession.UserId,
                EntityId = model.RelatedObjectId,
                Model = resourceUsageUpdateModel
            },
            new EntityUpdateDependenciesFactory<CreateCaseUpdateSnapshot>(async (snapshot, dc, ct) =>
            {
                // Merges the snapshot's own dependencies with the local ones. For a case parent,
                // GetTransitiveDependenciesAsync returns an empty list, so only the snapshot's
                // dependencies remain.
                var snapshotDependencies = snapshot.GetDependencies();
                var localDependencies = await GetTransitiveDependenciesAsync(dc, model, ct);
                return snapshotDependencies.Concat(localDependencies);
            }),
            ct: ct) is not null)
        {
            // Runs only after a non-null enqueue result.
            await SendResourceUsageCreationNotificationAsync(model, ct);
        }
    }

    /// <summary>
    /// Follows the same flow as the case path but builds and enqueues a work-ticket update, with
    /// the ticket id as EntityId.
    /// </summary>
    private async Task DoCreateWorkTicketUpdateResourceUsageAsync(DataContext dc, ResourceUsageUpdateModel model,
        CancellationToken ct)
    {
        // A zero id means no parent ticket was given, so the method fails before any lookup.
        if (model.RelatedObjectId == 0) throw new InvalidOperationException(nameof(model.RelatedObjectId));

        ct.ThrowIfCancellationRequested();

        var user = await GetUserAsync(dc, HasUserSession.UserSession.UserId, ct) ?? throw new InvalidOperationException("user");
        // A missing ticket throws InvalidOperationException, as a missing case does above.
        var workTicket = await GetWorkTicketAsync(dc, model.RelatedObjectId, ct) ?? throw new InvalidOperationException("workTicket");

        await using var pc = await navigator.DisplayProgressAsync(ct: ct);
        
        pc.Report(model.Type == ResourceUsageModelType.MaterialUsage
            ? AppResources.CreatingWorkTicketMaterialUsageRecord
            : AppResources.CreatingWorkTicketMiscellaneousExpenseRecord);

        var resourceUsageUpdateModel = await WorkTicketUpdateViewModel.GetWorkTicketUpdateModel(dc, workTicket, transition: null, ct: ct, user: user, hasUserSession: HasUserSession,
            userLocationService: userLocationService);

        // The update carries only the usage being created.
        resourceUsageUpdateModel.ResourceUsageUpdateModels = [model];

        if (await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreateWorkTicketUpdateServerAction, CreateWorkTicketUpdateSnapshot>(
            dc,
            new CreateWorkTicketUpdateLocalAction(HasUserSession, FileManager)
            {
                UserId = HasUserSession.UserSession.UserId,
                EntityId = model.RelatedObjectId,
                Model = resourceUsageUpdateModel
            },
            new EntityUpdateDependenciesFactory<CreateWorkTicketUpdateSnapshot>(async (snapshot, dc, ct) =>
            {
                var snapshotDependencies = snapshot.GetDependencies();
                // For a work ticket this adds a transitive dependency on the ticket's case when
                // one exists. For example, case id 42 gives Reference "42" under the SR type name.
                var localDependencies = await GetTransitiveDependenciesAsync(dc, model, ct);
                return snapshotDependencies.Concat(localDependencies);
            }),
            ct: ct) is not null)
        {
            await SendResourceUsageCreationNotificationAsync(model, ct);
        }
    }

    /// <summary>
    /// Announces a newly created usage. It reads ResourceUsageId after the enqueue and throws
    /// InvalidOperationException if the model still has none.
    /// </summary>
    private async Task SendResourceUsageCreationNotificationAsync(ResourceUsageUpdateModel model, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        if (!model.ResourceUsageId.HasValue) throw new InvalidOperationException(nameof(model.ResourceUsageId));

        // Any non-material type maps to MiscellaneousUsage.
        var updateActionObject = model.Type == ResourceUsageModelType.MaterialUsage
            ? UpdateActionObject.MaterialUsage
            : UpdateActionObject.MiscellaneousUsage;

        // The event payload marks this as a local create of the usage identified by its id.
        var updateActionData = new UpdateActionData(model.ResourceUsageId.Value, UpdateActionType.Create,
            updateActionObject, UpdateActionKind.Local);

        await EventBus.Post(new UpdatesCreatedEvent([updateActionData]));
    }

    /// <summary>
    /// Shows progress, then dispatches by usage type. NTE validation and the edit gate are run
    /// beforehand, in UpdateResourceUsage.
    /// </summary>
    private async Task DoEditResourceUsageAsync(DataContext dc, ResourceUsageUpdateModel model, CancellationToken ct)
    {
        // A null RelatedUpdate is refused here, before any progress is shown; the type-specific
        // methods choose their action from it.
        if (model.RelatedUpdate is null)
        {
            throw new InvalidOperationException("model.RelatedUpdate");
        }

        ct.ThrowIfCancellationRequested();

        await using var pc = await navigator.DisplayProgressAsync(ct: ct);
        pc.Report(model.Type is ResourceUsageModelType.MaterialUsage
            ? AppResources.EditingMaterialUsage
            : AppResources.EditingMiscellaneousExpense);

        // Note: NTE validation already performed in main UpdateResourceUsage method

        switch (model.Type)
        {
            case ResourceUsageModelType.MaterialUsage:
            {
                await DoEditMaterialUsageAsync(dc, model, ct);
                break;
            }
            case ResourceUsageModelType.MiscellaneousUsage:
            {
                await DoEditMiscellaneousUsageAsync(dc, model, ct);
                break;
            }
            default:
                // Caught by the filter in UpdateResourceUsage and shown as the generic error.
                throw new ArgumentOutOfRangeException(nameof(model.Type), model.Type, "DoEditResourceUsageAsync: Invalid model type received");
        }
    }

    /// <summary>
    /// Only edits whose RelatedUpdate is a WTUpdate and which carry a usage id are checked; every
    /// other edit is allowed. For the checked ones, the result comes from
    /// IsServerBackedOrPendingCreateAsync for the matching entity type.
    /// </summary>
    private async Task<bool> CanEditResourceUsageAsync(DbContext dc, ResourceUsageUpdateModel model, CancellationToken ct)
    {
        if (model.RelatedUpdate is not WTUpdate || !model.ResourceUsageId.HasValue)
        {
            return true;
        }

        // Unknown usage types throw ArgumentOutOfRangeException, which the caller catches.
        return model.Type switch
        {
            ResourceUsageModelType.MaterialUsage =>
                await IsServerBackedOrPendingCreateAsync<MaterialUsage>(dc, model.ResourceUsageId.Value, ct),
            ResourceUsageModelType.MiscellaneousUsage =>
                await IsServerBackedOrPendingCreateAsync<MiscellaneousUsage>(dc, model.ResourceUsageId.Value, ct),
            _ => throw new ArgumentOutOfRangeException(nameof(model.Type), model.Type,
                "CanEditResourceUsageAsync: Invalid model type received")
        };
    }

    /// <summary>
    /// Has three outcomes. If no row has the id, it returns false. If the row has a SyncId, it
    /// returns true. If the row is local only, it returns true only when a queued add job for it
    /// exists.
    /// </summary>
    private async Task<bool> IsServerBackedOrPendingCreateAsync<TResourceUsage>(DbContext dc, long resourceUsageId,
        CancellationToken ct)
        where TResourceUsage : ResourceUsage
    {
        // Projecting to bool? lets SingleOrDefaultAsync tell a missing row (null) apart from a row
        // without a SyncId (false). More than one row with the id throws.
        var isServerBacked = await dc.Set<TResourceUsage>()
            .Where(it => it.Id == resourceUsageId)
            .Select(it => (bool?)it.SyncId.HasValue)
            .SingleOrDefaultAsync(ct);

        if (!isServerBacked.HasValue)
        {
            return false;
        }

        // Short-circuits, so the job scan runs only for rows without a SyncId.
        return isServerBacked.Value || await HasPendingCreateForAsync<TResourceUsage>(dc, resourceUsageId, ct);
    }

    /// <summary>
    /// Finds queued, errored or conflicted jobs with an entity or transitive dependency on this
    /// usage, then confirms that one of them actually adds it.
    /// </summary>
    private async Task<bool> HasPendingCreateForAsync<TResourceUsage>(DbContext dc, long resourceUsageId, CancellationToken ct)
        where TResourceUsage : ResourceUsage
    {
        // Name and reference must match the form dependencies are written in: the full type name
        // and the invariant-culture id string, e.g. id 1234 becomes "1234".
        var typeName = typeof(TResourceUsage).GetFullName(true);
        var reference = resourceUsageId.ToString(CultureInfo.InvariantCulture);
        // The read is untracked. Including Payload makes the stored snapshot available to
        // LoadSnapshot below.
        var jobs = await dc.Set<ServerUpdateJob>()
            .AsNoTracking()
            .Include(it => it.Payload)
            .Where(it => it.Status == ServerUpdateStatus.Queued
                || it.Status == ServerUpdateStatus.Error
                || it.Status == ServerUpdateStatus.Conflict)
            .Where(it => it.Dependencies.Any(dependency =>
                (dependency.Type == ServerUpdateDependencyType.Entity
                    || dependency.Type == ServerUpdateDependencyType.Transitive)
                && dependency.Name == typeName
                && dependency.Reference == reference))
            .ToListAsync(ct);

        // Jobs are checked in list order, and the first match returns true.
        foreach (var job in jobs)
        {
            IServerUpdateSnapshot snapshot;
            try
            {
                snapshot = await job.Payload.LoadSnapshot(snapshotSerializer, ct);
            }
            catch (Exception e)
            {
                // A payload that can't be loaded is logged and skipped, so one bad job doesn't
                // fail the edit check.
                Logger.LogWarning(e, "Unable to inspect pending resource usage update job #{JobId}", job.Id);
                continue;
            }

            // A dependency match alone isn't enough. The snapshot must contain an Add of exactly
            // this entity type and id, so a job that only edits usage 1234 doesn't count.
            if (snapshot is IEntityUpdateSnapshot entitySnapshot
                && entitySnapshot.Updates.Any(it => it.UpdateType == LordaLin.Imms.Actions.Queue.EntityUpdateType.Add
                    && it.EntityType == typeof(TResourceUsage)
                    && it.EntityId == resourceUsageId))
            {
                return true;
            }
        }

        // No pending job adds this usage.
        return false;

    }

    /// <summary>
    /// Chooses the edit action by the runtime type of RelatedUpdate: WTUpdate, SRUpdate,
    /// PMTaskUpdate or TaskUpdate. C# tests the cases in order, so the first matching type wins.
    /// Each action's EntityId is the usage id, not the parent's id.
    /// </summary>
    private async Task DoEditMaterialUsageAsync(DataContext dc, ResourceUsageUpdateModel model, CancellationToken ct)
    {
        // An edit needs the id of an existing usage.
        if (model.ResourceUsageId is null) throw new InvalidOperationException("model.ResourceUsageId");

        UpdateActionData updateActionData;

        switch (model.RelatedUpdate)
        {
            case WTUpdate wtUpdate :
                if (await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<EditWtMaterialUsageServerAction, EditWtMaterialUsageSnapshot>(
                    dc,
                    new EditWtMaterialUsageLocalAction(HasUserSession, FileManager)
                    {
                        UserId = HasUserSession.UserSession.UserId,
                        EntityId = model.ResourceUsageId.Value,
                        Model = model
                    },
                    new EntityUpdateDependenciesFactory<EditWtMaterialUsageSnapshot>(async (snapshot, dc, ct) =>
                    {
                        var snapshotDependencies = snapshot.GetDependencies();
                        // Whether a case dependency is added depends on model.Related, not on the
                        // kind of RelatedUpdate matched here.
                        var localDependencies = await GetTransitiveDependenciesAsync(dc, model, ct);
                        return snapshotDependencies.Concat(localDependencies);
                    }),
                    ct: ct) is not null)
                {
                    break;
                }

                // A null enqueue result leaves the method without posting an event; break is taken
                // only on success.
                return;
            case SRUpdate srUpdate:
                if (await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<EditSrMaterialUsageServerAction, EditSrMaterialUsageSnapshot>(
                    dc,
                    new EditSrMaterialUsageLocalAction(HasUserSession, FileManager)
                    {
                        UserId = HasUserSession.UserSession.UserId,
                        EntityId = model.ResourceUsageId.Value,
                        Model = model
                    },
                    new EntityUpdateDependenciesFactory<EditSrMaterialUsageSnapshot>(async (snapshot, dc, ct) =>
                    {
                        var snapshotDependencies = snapshot.GetDependencies();
                        var localDependencies = await GetTransitiveDependenciesAsync(dc, model, ct);
                        return snapshotDependencies.Concat(localDependencies);
                    }),
                    ct: ct) is not null)
                {
                    break;
                }

                return;
            case PMTaskUpdate pmTaskUpdate:
                if (await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<EditPmTaskMaterialUsageServerAction, EditPmTaskMaterialUsageSnapshot>(
                    dc,
                    new EditPmTaskMaterialUsageLocalAction(HasUserSession, FileManager)
                    {
                        UserId = HasUserSession.UserSession.UserId,
                        EntityId = model.ResourceUsageId.Value,
                        Model = model
                    },
                    new EntityUpdateDependenciesFactory<EditPmTaskMaterialUsageSnapshot>(async (snapshot, dc, ct) =>
                    {
                        var snapshotDependencies = snapshot.GetDependencies();
                        var localDependencies = await GetTransitiveDependenciesAsync(dc, model, ct);
                        return snapshotDependencies.Concat(localDependencies);
                    }),
                    ct: ct) is not null)
                {
                    break;
                }

                return;
            case TaskUpdate:
                if (await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<EditDeviceTaskMaterialUsageServerAction, EditDeviceTaskMaterialUsageSnapshot>(
                    dc,
                    new EditDeviceTaskMaterialUsageLocalAction(HasUserSession, FileManager)
                    {
                        UserId = HasUserSession.UserSession.UserId,
                        EntityId = model.ResourceUsageId.Value,
                        Model = model
                    },
                    new EntityUpdateDependenciesFactory<EditDeviceTaskMaterialUsageSnapshot>(async (snapshot, dc, ct) =>
                    {
                        var snapshotDependencies = snapshot.GetDependencies();
                        var localDependencies = await GetTransitiveDependenciesAsync(dc, model, ct);
                        return snapshotDependencies.Concat(localDependencies);
                    }),
                    ct: ct) is not null)
                {
                    break;
                }

                return;

            default:
                // A null RelatedUpdate would also land here, since type patterns never match null.
                // The caller rejects null first, though.
                if (model.RelatedUpdate is not null)
                {
                    Logger.LogInformation("RelatedUpdateType: {RelatedUpdateType}", model.RelatedUpdate.GetType());
                }

                throw new ArgumentOutOfRangeException(nameof(model.RelatedUpdate),
                    model.RelatedUpdate,
                    "DoEditMaterialUsageAsync: Invalid related update received");

        }

        // Reached only through a successful break, so the event always follows a non-null enqueue.
        updateActionData = new UpdateActionData(model.ResourceUsageId.Value, UpdateActionType.Edit,
            UpdateActionObject.MaterialUsage, UpdateActionKind.Local);

        await EventBus.Post(new UpdatesCreatedEvent([updateActionData]));
    }

    /// <summary>
    /// Mirrors the material-usage edit path, but with the miscellaneous-usage actions and
    /// snapshots.
    /// </summary>
    private async Task DoEditMiscellaneousUsageAsync(DataContext dc, ResourceUsageUpdateModel model, CancellationToken ct)
    {
        // An edit needs the id of an existing usage.
        if (model.ResourceUsageId is null) throw new InvalidOperationException("model.ResourceUsageId");

        UpdateActionData updateActionData;

        switch (model.RelatedUpdate)
        {
            case WTUpdate:
                if (await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<EditWtMiscellaneousUsageServerAction, EditWtMiscellaneousUsageSnapshot>(
                    dc,
                    new EditWtMiscellaneousUsageLocalAction(HasUserSession, FileManager)
                    {
                        UserId = HasUserSession.UserSession.UserId,
                        EntityId = model.ResourceUsageId.Value,
                        Model = model
                    },
                    new EntityUpdateDependenciesFactory<EditWtMiscellaneousUsageSnapshot>(async (snapshot, dc, ct) =>
                    {
                        var snapshotDependencies = snapshot.GetDependencies();
                        var localDependencies = await GetTransitiveDependenciesAsync(dc, model, ct);
                        return snapshotDependencies.Concat(localDependencies);
                    }),
                    ct: ct) is not null)
                {
                    break;
                }

                // A null enqueue result returns without posting an event.
                return;
            case SRUpdate:
                if (await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<EditSrMiscellaneousUsageServerAction, EditSrMiscellaneousUsageSnapshot>(
                    dc,
                    new EditSrMiscellaneousUsageLocalAction(HasUserSession, FileManager)
                    {
                        UserId = HasUserSession.UserSession.UserId,
                        EntityId = model.ResourceUsageId.Value,
                        Model = model
                    },
                    new EntityUpdateDependenciesFactory<EditSrMiscellaneousUsageSnapshot>(async (snapshot, dc, ct) =>
                    {
                        var snapshotDependencies = snapshot.GetDependencies();
                        var localDependencies = await GetTransitiveDependenciesAsync(dc, model, ct);
                        return snapshotDependencies.Concat(localDependencies);
                    }),
                    ct: ct) is not null)
                {
                    break;
                }

                return;
            case PMTaskUpdate:
                if (await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<EditPmTaskMiscellaneousUsageServerAction, EditPmTaskMiscellaneousUsageSnapshot>(
                    dc,
                    new EditPmTaskMiscellaneousUsageLocalAction(HasUserSession, FileManager)
                    {
                        UserId = HasUserSession.UserSession.UserId,
                        EntityId = model.ResourceUsageId.Value,
                        Model = model
                    },
                    new EntityUpdateDependenciesFactory<EditPmTaskMiscellaneousUsageSnapshot>(async (snapshot, dc, ct) =>
                    {
                        var snapshotDependencies = snapshot.GetDependencies();
                        var localDependencies = await GetTransitiveDependenciesAsync(dc, model, ct);
                        return snapshotDependencies.Concat(localDependencies);
                    }),
                    ct: ct) is not null)
                {
                    break;
                }

                return;
            case TaskUpdate:
                if (await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<EditDeviceTaskMiscellaneousUsageServerAction, EditDeviceTaskMiscellaneousUsageSnapshot>(
                    dc,
                    new EditDeviceTaskMiscellaneousUsageLocalAction(HasUserSession, FileManager)
                    {
                        UserId = HasUserSession.UserSession.UserId,
                        EntityId = model.ResourceUsageId.Value,
                        Model = model
                    },
                    new EntityUpdateDependenciesFactory<EditDeviceTaskMiscellaneousUsageSnapshot>(async (snapshot, dc, ct) =>
                    {
                        var snapshotDependencies = snapshot.GetDependencies();
                        var localDependencies = await GetTransitiveDependenciesAsync(dc, model, ct);
                        return snapshotDependencies.Concat(localDependencies);
                    }),
                    ct: ct) is not null)
                {
                    break;
                }

                return;
            // Unmatched related updates are logged by type and then rejected with
            // ArgumentOutOfRangeException.
            default:
                if (model.RelatedUpdate is not null)
                {
                    Logger.LogInformation("RelatedUpdateType: {RelatedUpdateType}", model.RelatedUpdate.GetType());
                }

                throw new ArgumentOutOfRangeException(nameof(model.RelatedUpdate),
                    model.RelatedUpdate,
                    "DoEditMiscellaneousUsageAsync: Invalid related update received");
        }

        // Marks this as a local edit of a miscellaneous usage.
        updateActionData = new UpdateActionData(model.ResourceUsageId.Value, UpdateActionType.Edit,
            UpdateActionObject.MiscellaneousUsage, UpdateActionKind.Local);

        await EventBus.Post(new UpdatesCreatedEvent([updateActionData]));
    }

    /// <summary>
    /// Loads the case together with its custom fields.
    /// </summary>
    private static Task<SR?> GetCaseAsync(DbContext dc, long id, CancellationToken ct)
    {
        return CaseQueries.GetCaseWithCustomFieldsAsync(dc, id, ct);
    }

    private static Task<WT?> GetWorkTicketAsync(DbContext dc, long id, CancellationToken ct)
    {
        return WorkTicketQueries.GetWorkTicketAsync(dc, id, ct);
    }

    /// <summary>
    /// The id passed in is the session's user id, and it is matched as a sync id.
    /// </summary>
    private static Task<User?> GetUserAsync(DbContext dc, long id, CancellationToken ct)
    {
        return UserQueries.GetUserForSyncIdAsync(dc, id, ct);
    }

    /// <summary>
    /// Only work-ticket usages get an extra dependency. For every other related object the list is
    /// empty.
    /// </summary>
    private static async Task<ICollection<IServerUpdateDependency>> GetTransitiveDependenciesAsync(DbContext dc,
        ResourceUsageUpdateModel model, CancellationToken ct)
    {
        List<IServerUpdateDependency> dependencies = [];

        switch (model.Related)
        {
            case ResourceUsageUpdateModel.RelatedObject.WorkTicket :
                // If the ticket has no related case, no dependency is added.
                var caseId = await model.GetRelatedCaseIdAsync(dc, ct);
                if (caseId is not null)
                {

                    dependencies.Add(new ServerUpdateDependency
                    {
                        Type = ServerUpdateDependencyType.Transitive,
                        Name = typeof(SR).GetFullName(true),
                        Reference = caseId.Value.ToString(CultureInfo.InvariantCulture),
                    });
                }

                break;
        }

        return dependencies;
    }
}
