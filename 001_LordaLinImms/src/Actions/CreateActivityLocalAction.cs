/*
 * Builds a new activity from the edit model, stages it and any billable labor as tracked
 * additions, and packages the result for the server. Execute checks that the model is a create,
 * builds the entity, maps it to an Activity_DTO inside a new ActivityCreate action, saves the
 * update records, and returns a snapshot. The snapshot holds that action and every record gathered
 * by TrackChanges.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Extensions;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using System.Collections.Immutable;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

///<inheritdoc/>
public sealed class CreateActivityLocalAction :
    ActivityUpdateLocalAction<ActivityCreate, CreateActivitySnapshot>
{
    public CreateActivityLocalAction(IHasUserSession hasUserSession, IFileManager fileManager)
        : base(hasUserSession, fileManager)
    {
    }

    ///<inheritdoc/>
    public override async Task<CreateActivitySnapshot> Execute(
        DataContext dc,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Fails when Model is null as well as when IsCreate is false.
        if (Model is not { IsCreate: true })
        {
            throw new InvalidOperationException($"{nameof(Model)}.{nameof(Model.IsCreate)} cannot be false");
        }

        var activity = await CreateActivityAsync(dc, ct) ?? throw new InvalidOperationException("activity");

        DataMapper mapper = new();

        var activityDto = mapper.Map<Activity_DTO>(activity);

        // Each call gets a fresh random ActionId.
        ActivityCreate action = new()
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = activityDto
        };

        // Runs after mapping so the records are saved before the snapshot copies UpdateRecords.
        await SaveUpdateRecordsAsync(dc, ct);

        return new CreateActivitySnapshot
        {
            Action = action,
            Updates = UpdateRecords.Values.ToImmutableHashSet()
        };
    }

    private async Task<Activity?> CreateActivityAsync(DbContext dc, CancellationToken ct)
    {
        // First() throws if there are no assignees; only the first assignee gets the activity and
        // the labor lookup.
        var assignee = Model.Assignees.Items.First();

        var laborModel = Model.GetLaborForUser(assignee);

        // Related entities are looked up by Id through FindAsync. The optional SR, WT and task
        // lookups are skipped when their model is null. Duration becomes whole minutes, truncated:
        // 90.5 minutes gives 90, and a null duration gives 0.
        var activity = new Activity
        {
            Uuid = Model.Uuid,
            Contract = await dc.FindAsync<Contract>([Model.Contract.Id], ct),
            Category = await dc.FindAsync<ActivityCategory>([Model.Category.Id], ct),
            Assignee = await dc.FindAsync<User>([assignee.Id], ct),
            Disabled = Model.Disabled,
            StartDate = Model.StartDate,
            Duration = Model.Duration is { } dur ? (int)dur.TotalMinutes : 0,
            Sr = Model.CaseListModel == null ? null : await dc.FindAsync<SR>([Model.CaseListModel.Id], ct),
            Wt = Model.WorkTicketListModel == null ? null : await dc.FindAsync<WT>([Model.WorkTicketListModel.Id], ct),
            Task = Model.TaskModel == null ? null : await dc.FindAsync<ImmsTask>([Model.TaskModel.Id], ct),
            EndDate = Model.EndDate,
            Mileage = Model.Mileage,
            Description = Model.Description,
            BillableLabor = laborModel is not null && laborModel.Disabled == false
                ? TrackChanges(EntityUpdateType.Add, new BillableLabor
                {
                    Uuid = laborModel.Uuid ?? Guid.NewGuid().ToString(),
                    Category = await dc.FindAsync<LaborCategory>([laborModel.Category.Id], ct),
                    Rate = laborModel.Rate,
                    Duration = laborModel.Duration is { } duration ? (int)duration.TotalMinutes : 0, // Minutes
                    Disabled = laborModel.Disabled,
                    Description = laborModel.Description,
                    HourlyRate = new Price // Money per hour
                    {
                        Amount = laborModel.HourlyRate?.Amount ?? 0,
                        Currency = laborModel.HourlyRate?.Currency ?? InternationalCurrency.Usd
                    }
                })
                : null
        };

        return TrackChanges(EntityUpdateType.Add, activity);
    }
}
