/*
 * Logs every tracked entry involved when a SaveChanges call fails with a
 * DbUpdateConcurrencyException, for both sync and async saves. It only writes the log and leaves
 * the failure itself to EF Core.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Diagnostics;

public sealed class DbUpdateConcurrencyErrorLogInterceptor : SaveChangesInterceptor {
    private readonly ILogger logger = Logging.GetLogger<DbUpdateConcurrencyErrorLogInterceptor>();
    
    public override void SaveChangesFailed(DbContextErrorEventData eventData) {
        InterceptError(eventData);
    }

    public override Task SaveChangesFailedAsync(DbContextErrorEventData eventData, 
        CancellationToken ct = new CancellationToken()) {
        
        InterceptError(eventData);
        return Task.CompletedTask;
    }

    private void InterceptError(IErrorEventData eventData) {
        // Other failures pass without logging. Entries are written one per line, each with a
        // leading dash.
        if (eventData.Exception is not DbUpdateConcurrencyException exception) {
            return;
        }
        logger.LogError("Database update concurrency conflict for:\n{Entries}",
            string.Join(Environment.NewLine, exception.Entries.Select((it) => $" - {it}")));
    }
}
