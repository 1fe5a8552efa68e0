using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Actions;

public class DeleteOrphanImmsTasksAction : IDataAction
{
    private readonly ILogger logger = Logging.GetLogger<DeleteOrphanImmsTasksAction>();
    private const string TypeName = nameof(DeleteOrphanImmsTasksAction);

    public async Task Execute(DataContext dc, CancellationToken ct = default)
    {
        // The count is thrown away here; callers that need it use ExecuteWithDeletedRowCountAsync.
        await ExecuteWithDeletedRowCountAsync(dc, ct);
    }

    /// <summary>
    /// Returns the number of tasks flagged for batch deletion. No rows are physically removed, so
    /// the count is of rows updated.
    /// </summary>
    public async Task<int> ExecuteWithDeletedRowCountAsync(DataContext dc, CancellationToken ct = default)
    {
        int totalDeletedRows = 0;

        // Delete all orphan ImmsTask objects.
        // ImmsTask objects which are exclusively a part of a Session that has been deleted.
#if IMMS_TASK_SESSION_COPY // other version: its ImmsTasks, ImmsEvents, SubjectImmsTasks and ImmsTaskSources tables hold the session links; this data model stores ImmsTask in Task and has none of them
        var tasks = await dc.ImmsTasks.FromSql(
$"""
SELECT *
  FROM ImmsTasks
 WHERE Id NOT IN
       ( SELECT ImmsTaskId FROM ImmsEvents       WHERE ImmsTaskId IS NOT NULL UNION 
         SELECT ImmsTaskId FROM SubjectImmsTasks WHERE ImmsTaskId IS NOT NULL UNION 
         SELECT ImmsTaskId FROM ImmsTaskSources  WHERE ImmsTaskId IS NOT NULL
       )
""")
            .Select(it => it.Id)
            .ToHashSetAsync(ct);
#else
        // No table here links an ImmsTask to a session, so no task is left orphaned by a deleted one.
        var tasks = new HashSet<long>();
#endif

        // With no orphans, the update and its log line are skipped and the method returns 0.
        if (tasks.Count > 0)
        {
            logger.LogInformation(
                "Found {Count} orphan ImmsTask objects to delete",
                tasks.Count);

            // Set deleted status
            var rows = await dc.ImmsTasks.Where(a=>tasks.Contains(a.Id))
                .ExecuteUpdateAsync(a=>a.SetProperty(b=>b.SyncStatus, b=>b.SyncStatus | DataSyncStatus.Deleted), ct);

            totalDeletedRows += rows;

            logger.LogInformation(
                "Deleted {DeletedCount} ImmsTask objects (given {GivenCount} candidates)",
                rows,
                tasks.Count);
        }

        logger.LogInformation(
            "{TypeName} completed. Total deleted rows: {TotalDeletedRows}",
            TypeName,
            totalDeletedRows);

        return totalDeletedRows;
    }
}
