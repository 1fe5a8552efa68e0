/*
 * Runs the four orphan cleanup actions one after another on one context inside a single
 * transaction and adds up the rows each one reports as deleted. Pending context changes are saved
 * and the transaction is committed only after all four succeed. If any step throws, the commit is
 * skipped, and the finally block still disposes the transaction. The total is returned in a result
 * so callers can tell whether anything was removed.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

// Configure post-sync cleanup here by adding or removing individual IDataAction items.
[SuppressMessage("Style", "IDE0270:Use coalesce expression", Justification = "Clearer.")]
public class DeleteOrphanDataAction : IDataAction
{
    #region IDataAction

    public async Task Execute(DataContext dc, CancellationToken ct = new())
    {
        await ExecuteWithResultAsync(dc, ct);
    }

    #endregion

    #region Methods

    public async Task<DeleteOrphanDataResult> ExecuteWithResultAsync(DataContext dc, CancellationToken ct = default)
    {
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));

        var totalStartTimestamp = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // The transaction is opened before any action runs, so all four sets of deletes share it.
        var tx = await dc.BeginTransactionAsync(ct);

        try
        {
            var deletedRowCount = 0;
            // The actions run in this fixed order, and each new instance is used only once.
            deletedRowCount += await new DeleteOrphanWorkFormDataAction().ExecuteWithDeletedRowCountAsync(dc, ct);
            deletedRowCount += await new DeleteOrphanDeviceAutomaticTransitionsAction().ExecuteWithDeletedRowCountAsync(dc, ct);
            deletedRowCount += await new DeleteOrphanCaseAutomaticTransitionsAction().ExecuteWithDeletedRowCountAsync(dc, ct);
            deletedRowCount += await new DeleteOrphanImmsTasksAction().ExecuteWithDeletedRowCountAsync(dc, ct);

            await dc.SaveChangesAsync(ct);
            await tx.CommitAsync(ct);

            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));
            return new DeleteOrphanDataResult(deletedRowCount);
        }
        finally
        {
            // Disposal runs on both success and failure; after an exception, no commit has
            // happened.
            if (tx != null)
                await tx.DisposeAsync();
        }
    }

    #endregion

    #region Members

    private const string TypeName = nameof(DeleteOrphanDataAction);

    readonly ILogger logger = Logging.GetLogger<DeleteOrphanDataAction>();

    #endregion
}
