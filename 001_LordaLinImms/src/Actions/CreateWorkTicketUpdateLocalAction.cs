/*
 * Records a plain field update to a work ticket locally and wraps it as a queued update action.
 * Execute loads the user and ticket, then fills the ticket and a new update through the base class
 * helpers. It saves the tracked update records and calls the model's UpdateResourceUsageIds and
 * UpdateActivityIds with the new update. It returns a snapshot whose UpdateTemplate is the same
 * object as its Action.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using WTUpdate = LordaLin.Imms.Client.WTUpdate;

namespace LordaLin.Imms.Actions;

public sealed class CreateWorkTicketUpdateLocalAction(
    IHasUserSession hasUserSession,
    IFileManager fileManager) : WorkTicketUpdateLocalAction<WTUpdate, CreateWorkTicketUpdateSnapshot>(hasUserSession, fileManager)
{
    private const string TypeName = nameof(CreateWorkTicketUpdateLocalAction);

    private readonly ILogger logger = Logging.GetLogger<CreateWorkTicketUpdateLocalAction>();

    /// <summary>
    /// Dereferenced with the null-forgiving operator after saving, so it must be set before Execute
    /// runs.
    /// </summary>
    public WorkTicketUpdateModel? Model { get; set; }

    public override async Task<CreateWorkTicketUpdateSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var user = await LoadUserAsync(dc, ct) ??
            throw new InvalidOperationException("user");
        var workTicket = await LoadWorkTicketAsync(dc, ct) ??
            throw new InvalidOperationException("workTicket");

        var mapper = new DataMapper();
        var date = DateTime.Now;
        var workTicketUpdate = new LordaLin.Imms.Data.Entities.WTUpdate();

        var entity = await UpdateLocalEntityAsync(dc, workTicket, workTicketUpdate, Model,
            user, mapper, date, ct);
        var entityUpdate = await UpdateLocalEntityUpdateAsync(dc, workTicket, workTicketUpdate, Model,
            user, mapper, date, ct);

        var workTicketUpdateAction = new WTUpdate
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = entity!,
            EntityUpdate = entityUpdate!
        };

        // Runs before the model's id updates, so those calls see the update after it has been
        // saved.
        await SaveUpdateRecordsAsync(dc, ct);

        Model!.UpdateResourceUsageIds(workTicketUpdate);
        Model!.UpdateActivityIds(workTicketUpdate);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
            TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        // UpdateTemplate and Action reference one object, so a change made through either shows in
        // both.
        return new CreateWorkTicketUpdateSnapshot
        {
            Action = workTicketUpdateAction,
            Updates = UpdateRecords.Values.ToImmutableHashSet(),
            UpdateTemplate = workTicketUpdateAction
        };
    }
}
