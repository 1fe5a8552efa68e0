/*
 * Prevents database commands from being created on the UI thread by throwing before EF Core builds
 * the command, so the caller of the query gets an InvalidOperationException.
 */
using Microsoft.EntityFrameworkCore.Diagnostics;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Diagnostics; 

internal sealed class DbMainThreadUsageInterceptor : DbCommandInterceptor {
    private readonly IMainThread mainThread;

    public DbMainThreadUsageInterceptor(IMainThread mainThread) {
        this.mainThread = mainThread ?? throw new ArgumentNullException(nameof(mainThread));
    }

    public override InterceptionResult<System.Data.Common.DbCommand> CommandCreating(CommandCorrelatedEventData eventData, 
        InterceptionResult<System.Data.Common.DbCommand> result) {
        // Both conditions must hold, so a main thread without a SynchronizationContext is let
        // through.
        if (SynchronizationContext.Current != null && mainThread.IsMainThread) {
            throw new InvalidOperationException("Database operations are not allowed on the UI thread");
        }
        return base.CommandCreating(eventData, result);
    }
}
