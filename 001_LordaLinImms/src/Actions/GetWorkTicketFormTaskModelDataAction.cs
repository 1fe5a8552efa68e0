/*
 * Loads one work-ticket form task by FormTaskId and pairs it with a scope state taken from the
 * ticket's form task set template. The ticket, its machine state and the template set are each
 * resolved in turn, and each result feeds the next lookup.
 */
using System.Diagnostics;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public sealed class GetWorkTicketFormTaskModelDataAction : WorkTicketAction, IDataAction<FormTaskDetailsModel>
{
    private const string TypeName = nameof(GetWorkTicketFormTaskModelDataAction);

    /// <summary>
    /// Key of the form task to load; set it before calling Execute.
    /// </summary>
    public long FormTaskId { get; set; }

    private readonly ILogger logger = Logging.GetLogger<GetWorkTicketFormTaskModelDataAction>();

    public async Task<FormTaskDetailsModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        if (dc is null)
            throw new ArgumentNullException(nameof(dc));

        ct.ThrowIfCancellationRequested();

        var startTime = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var formTask = await dc.Set<WTFormTask>()
            .GetDetails()
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(it => it.Id == FormTaskId, ct);

        // A missing form task or ticket yields null instead of a model, and skips the completion
        // log.
        if (formTask == null)
            return null;

        var wt = await GetWorkTicketAsync(dc, ct);
        if (wt == null)
            return null;

        var factoryState = await GetWorkTicketMachineAsync(dc, wt, ct);

        var set = await GetFormTaskSetTemplateAsync(dc, wt, factoryState, DataEntityExtensions.ChangeTrackingType.NoTrackingWithIdentityResolution, ct);

        // Null when no template set was found; otherwise the scope state of the first entity state
        // whose task templates link to the form task's template, or null if none does.
        var entityState = set?.EntityStates
            .Where(it => it.TaskTemplates.Any(
                templateLink => templateLink.TaskTemplate == formTask.TaskTemplate))
            .Select(it => it.ScopeState)
            .FirstOrDefault();

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(startTime));

        return new FormTaskDetailsModel
        {
            FormTask = formTask,
            EntityState = entityState
        };
    }
}
