/*
 * Records a local edit of an existing case and builds the queued SREdit action that will later be
 * sent to the server. Execute rejects a missing or create-mode Model, loads the user and case
 * through the base class, maps the case changes into a DTO and wraps it in an SREdit with a fresh
 * action id. It then lets custom fields attach to the action, saves the tracked update records and
 * returns them with the action in an EditCaseSnapshot.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;

namespace LordaLin.Imms.Actions;

public sealed class CreateCaseEditLocalAction(IHasUserSession hasUserSession, IFileManager fileManager)
    : CaseUpdateLocalAction<SREdit, EditCaseSnapshot>(hasUserSession, fileManager)
{
    private const string TypeName = nameof(CreateCaseEditLocalAction);
    private readonly ILogger logger = Logging.GetLogger<CreateCaseEditLocalAction>();

    public CaseUpdateModel? Model { get; set; }

    public override async Task<EditCaseSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Only edits of an existing case go through this action; a null model or a create model
        // fails before anything is loaded or tracked.
        if (Model == null || Model.IsCreate)
        {
            throw new InvalidOperationException(nameof(Model));
        }

        var totalWatchStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var user = await LoadUserAsync(dc, ct) ?? throw new InvalidOperationException("user");
        var @case = await LoadCaseAsync(dc, ct) ?? throw new InvalidOperationException("@case");

        var date = DateTime.Now;

        var mapper = new DataMapper();

        // Null is passed where the transit action passes a new SRUpdate, so a plain edit supplies
        // no update record of its own.
        var entity = await UpdateLocalEntityAsync(dc, @case, null, Model, user, mapper, date, ct);

        var caseEdit = new SREdit
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,

            Entity = entity
        };

        await ProcessCustomFieldsAsync(dc, @case, caseEdit, ct);

        // Runs after custom fields are processed so that anything they track is saved as well; the
        // snapshot below reads the same UpdateRecords collection.
        await SaveUpdateRecordsAsync(dc, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
            StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        
        return new EditCaseSnapshot
        {
            Action = caseEdit,
            Updates = UpdateRecords.Values.ToImmutableHashSet()
        };
    }
}
