using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Get the sync ids of PM tasks that are not complete.
/// </summary>
public class GetNotCompletePmTasksAction : IDataAction<ISet<long>>
{
    /// <summary>
    /// Type name of this action.
    /// </summary>
    private const string TypeName = nameof(GetNotCompletePmTasksAction);
    
    /// <summary>
    /// Logger.
    /// </summary>
    private readonly ILogger logger = Logging.GetLogger<GetNotCompletePmTasksAction>();
    
    /// <inheritdoc/>
    public async Task<ISet<long>> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        // The result is a set, so repeated sync ids collapse to one; with no matching tasks it is
        // empty, not null.
        return await dc
            .Set<PMTask>()
            .Where(it => it.SyncId != null && it.Status != null)
            .GetOpenTasks()
            .Select(it => it.SyncId!.Value)
            .ToHashSetAsync(ct);
    }
}
