using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Data action that removes orphan <see cref="WorkFormData"/> rows.
/// </summary>
public class DeleteOrphanWorkFormDataAction : IDataAction
{
    private const string TypeName = nameof(DeleteOrphanWorkFormDataAction);

    private readonly ILogger logger = Logging.GetLogger<DeleteOrphanWorkFormDataAction>();

    public async Task Execute(DataContext dc, CancellationToken ct = default)
    {
        // If you need the delete count, use ExecuteWithDeletedRowCountAsync.
        await this.ExecuteWithDeletedRowCountAsync(dc, ct);
    }

    /// <summary>
    /// Executes the action and returns the number of orphan form data rows deleted.
    /// </summary>
    public async Task<int> ExecuteWithDeletedRowCountAsync(DataContext dc, CancellationToken ct = default)
    {
        // Checked before the timer starts, so a null context throws without logging a start
        // message.
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));

        long totalStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
        this.logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Reads the entity Task from the data layer. The plain name Task is aliased to the
        // threading type in this file.
        DbSet<Data.Entities.Task> taskDbSet = dc.Set<Data.Entities.Task>();

        // NOTE: Task.FormDataId is nullable (some Tasks may not have a FormDataId).
        List<long> usedFormDataIds = await taskDbSet
            .Where(it => it.FormDataId.HasValue)
            .Select(it => it.FormDataId!.Value)
            .ToListAsync(ct);

        // The orphans are the WorkFormData rows that no task refers to.
        List<long> orphanIds = await dc.Set<WorkFormData>()
            .Where(it => !usedFormDataIds.Contains(it.Id))
            .Select(it => it.Id)
            .ToListAsync(ct);

        // Returns early when there is no orphan, so the batch delete is never called with an
        // empty id list. The completion line is still logged, and the result is 0.
        if (orphanIds.Count == 0)
        {
            this.logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));
            return 0;
        }

        // Removes the orphan WorkFormData rows, without removing their dependents.
        await dc.BatchDeleteObjectsByIdsAsync<WorkFormData>(
            ids: orphanIds,
            ct: ct);

        this.logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));
        return orphanIds.Count;
    }
}
