/*
 * Provides shared base classes for activity edit actions: a local action that applies an edit
 * model to a stored activity, and a server action that handles the server's reply and rollback.
 * The local side loads the activity with its details, copies the model onto it and its billable
 * labor, and records each changed entity through TrackChanges. It then returns a DTO that mirrors
 * the new state. The server side reloads the activity by the id stored in the snapshot and copies
 * server ids back onto it. On rollback, it posts an update event so listeners can refresh.
 */
using System.Threading;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Extensions;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

public abstract class ActivityUpdateSnapshot<TServerAction>()
    : EntityUpdateSnapshot<TServerAction>
    where TServerAction : EntityEditAction<Activity_DTO>
{

}

public abstract class ActivityUpdateLocalAction<TServerAction, TSnapshot>(
    IHasUserSession hasUserSession,
    IFileManager fileManager)
    : EntityUpdateLocalAction<TSnapshot>(hasUserSession, fileManager)
    where TServerAction : EntityEditAction<Activity_DTO>
    where TSnapshot : ActivityUpdateSnapshot<TServerAction>
{
    /// <summary>
    /// Created on first use by LazyInitializer, keyed to the runtime subclass type so log entries
    /// name the concrete action.
    /// </summary>
    private ILogger? logger;
    /// <summary>
    /// Starts as a null-forgiven placeholder, so it must be assigned before anything reads it.
    /// </summary>
    public ActivityUpdateModel Model { get; set; } = null!;

    protected ILogger Logger => LazyInitializer.EnsureInitialized(ref logger, () => Logging.GetLogger(GetType()))!;

    /// <summary>
    /// Looks up the activity by EntityId with its related details included, and yields null when no
    /// row matches; subclasses may override the query.
    /// </summary>
    protected virtual Task<Activity?> LoadActivityAsync(
        DataContext dc,
        CancellationToken ct
    )
    {
        return dc
            .Set<Activity>()
            .GetActivityDetails()
            .FirstOrDefaultAsync(it => it.Id == EntityId, ct);
    }

    protected async Task<Activity_DTO> UpdateActivityFromModel(
        DataContext dc,
        Activity activity,
        ActivityUpdateModel model,
        IMapper mapper,
        CancellationToken ct
    )
    {
        // The activity is recorded as an update, never an add, because it already exists in the
        // store.
        TrackChanges(EntityUpdateType.Update, activity);

        mapper.Reset();

        // Each reference is replaced by the entity found under the id the model holds for it.
        activity.Contract = await dc.FindAsync<Contract>([model.Contract?.Id], ct);
        activity.Category = await dc.FindAsync<ActivityCategory>([model.Category?.Id], ct);
        // Only the first assignee in the model is stored; any others are ignored.
        activity.Assignee = await dc.FindAsync<User>(
            [model.Assignees.Items.FirstOrDefault()?.Id],
            ct
        );
        activity.Disabled = model.Disabled;
        activity.StartDate = model.StartDate;
        // Stored as whole minutes with the fraction dropped, e.g. 1h 30m 45s becomes 90; a missing
        // duration becomes 0.
        activity.Duration = model.Duration.HasValue ? (int)model.Duration.Value.TotalMinutes : 0;
        activity.EndDate = model.EndDate;
        activity.Mileage = model.Mileage;
        activity.Description = model.Description;

        var activityDto = mapper.Map<Activity_DTO>(activity);

        mapper.Reset();

        // Handle the billable labor

        var billableLaborModel = model.GetLaborForUser(activity.Assignee);

        // If null then if there was a labor record for the activity before we should keep but
        // activated/deactivated status

        if (
            billableLaborModel == null
            && activity.BillableLabor != null
        )
        {
            // Reference-only labor keeps billableLaborModel null, so the early return below leaves
            // that labor untouched.
            if (activity.BillableLabor.SyncStatus.HasFlag(DataSyncStatus.IsReference))
            {
                Logger.LogInformation("Billable labor is reference only. ActivityId={ActivityId}, ActivitySyncId={ActivitySyncId}, BillableLaborId={BillableLaborId}, BillableLaborSyncId={BillableLaborSyncId}", activity.Id, activity.SyncId, activity.BillableLabor.Id, activity.BillableLabor.SyncId);
            }
            else
            {
                // If activity is disabled then labor will also be disabled otherwise we retain
                // state of labor record
                billableLaborModel = new BillableLaborModel(activity.BillableLabor) { Disabled = model.Disabled || activity.BillableLabor.Disabled };
            }
        }

        // If the newly set labor is a deactivated new labor then we do not need to
        // save a new labor record for a new item.
        if (billableLaborModel == null
            || (billableLaborModel.Id == 0 && billableLaborModel.Disabled))
        {
            // The returned DTO carries only the activity fields mapped above, with no labor
            // changes saved.
            return activityDto;
        }

        // - Labor does not exist then we create a new one and attach it to the item.
        // - Labor exists attach an existing record to it and change it.
        // - Labor exists but changed to another one.
        {
            // A model Id of 0 or an unknown Id yields a fresh, untracked BillableLabor.
            var billableLabor = await dc.FindAsync<BillableLabor>([billableLaborModel.Id], ct) ?? new BillableLabor();

            // An existing record keeps the model's Uuid, or gets a new one if the model has none;
            // a new record always gets a new Guid.
            billableLabor.Uuid = billableLabor.Id != 0 ? billableLaborModel.Uuid ?? Guid.NewGuid().ToString() : Guid.NewGuid().ToString();
            billableLabor.Category = await dc.FindAsync<LaborCategory>([billableLaborModel.Category?.Id], ct);
            billableLabor.Rate = billableLaborModel.Rate;
            billableLabor.Duration = billableLaborModel.Duration.HasValue ? (int)billableLaborModel.Duration.Value.TotalMinutes : 0;
            billableLabor.Disabled = billableLaborModel.Disabled;
            billableLabor.Description = billableLaborModel.Description;
            // When the model has a rate, its Price object itself is assigned, so the next two
            // lines rewrite the same values; without one, a new Price ends up as 0 in USD.
            billableLabor.HourlyRate = billableLaborModel.HourlyRate ?? new Price();
            billableLabor.HourlyRate.Amount = billableLaborModel.HourlyRate?.Amount ?? 0.0m;
            billableLabor.HourlyRate.Currency = billableLaborModel.HourlyRate?.Currency ?? InternationalCurrency.Usd;
            // The activity is looked up again by its id, so the labor points at the instance the
            // context returns.
            billableLabor.Activity = await dc.FindAsync<Activity>([activity.Id], ct);
            billableLabor.Update = activity.Update;
            

            activity.BillableLabor =  billableLabor;

            // An Id still at 0 marks a record that has not been saved yet, so it is tracked as an
            // add.
            TrackChanges(billableLabor.Id == 0 ? EntityUpdateType.Add : EntityUpdateType.Update, billableLabor);

            // The labor is mapped separately because the activity DTO was mapped before the labor
            // was changed.
            activityDto.BillableLabor = mapper.Map<BillableLabor_DTO>(billableLabor);  
        }

        mapper.Reset();

        return activityDto;
    }
}

public abstract class ActivityUpdateServerAction<TServerAction, TSnapshot>(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor)
    : EntityUpdateServerAction<TSnapshot>(
        fileManager,
        eventBus,
        hasUserSession,
        networkStatusMonitor)
    where TServerAction : EntityEditAction<Activity_DTO>
    where TSnapshot : ActivityUpdateSnapshot<TServerAction>
{
    /// <summary>
    /// The id comes from the snapshot instead of EntityId, so this works from queued snapshot data.
    /// </summary>
    protected Task<Activity?> LoadEntityAsync(
        DataContext dc,
        CancellationToken ct
    )
    {
        var activityId = Snapshot.GetEntityId(typeof(Activity));

        return dc
            .Set<Activity>()
            .GetActivityDetails()
            .FirstOrDefaultAsync(it => it.Id == activityId, ct);
    }

    /// <summary>
    /// Copies the server's id and Uuid onto the local activity and marks it synchronized; labor
    /// gets the same treatment only when both sides have one.
    /// </summary>
    protected void ProcessResultEntity(Activity activity, Activity_DTO activityDto)
    {
        activity.SyncId = activityDto.Id;
        activity.SyncStatus = DataSyncStatus.Synchronized;
        activity.Uuid = activityDto.Uuid;

        if (activityDto.BillableLabor == null || activity.BillableLabor == null)
        {
            return;
        }

        activity.BillableLabor.SyncId = activityDto.BillableLabor.Id;
        activity.BillableLabor.SyncStatus = DataSyncStatus.Synchronized;
        activity.BillableLabor.Uuid = activityDto.BillableLabor.Uuid;
    }

    public override async Task Rollback(
        DataContext dc,
        bool discarding = false,
        CancellationToken ct = default
    )
    {
        // The base rollback runs first, so the event is posted only after its work completes.
        await base.Rollback(dc, discarding, ct);

        // An edit snapshot announces an edit of the same activity. Any other snapshot is treated
        // as a create and is cancelled by posting a delete with id 0.
        if (Snapshot is ActivityUpdateSnapshot<ActivityEdit> _)
        {
            await EventBus.Post(new UpdatesCreatedEvent([
                new UpdateActionData(Snapshot.GetEntityId(typeof(Activity)), UpdateActionType.Edit, UpdateActionObject.Activity, UpdateActionKind.Local)]));
        }
        else
        {
            // Canceling with creating new activity already posted create event, to drop
            // it we must post a corresponding delete event.

            await EventBus.Post(new UpdatesCreatedEvent([
                new UpdateActionData(0, UpdateActionType.Delete, UpdateActionObject.Activity, UpdateActionKind.Local)]));
        }
    }
}
