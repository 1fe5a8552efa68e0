/*
 * Hooks EF Core's completed-save callbacks, both synchronous and asynchronous, to empty the
 * application-wide session cache after each save, unless the current logical execution context has
 * deferred that invalidation.
 */
using System;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore.Diagnostics;

namespace LordaLin.Imms.Utilities;

/// <summary>
///     Intercepts <see cref="Microsoft.EntityFrameworkCore.DbContext.SaveChanges"/> <i>et al.</i> methods to remove
///     entries from the application-wide <see cref="SessionMemoryCache"/>.
/// </summary>
public sealed class SessionMemoryCacheInterceptor : SaveChangesInterceptor {

    /// <inheritdoc/>
    public override int SavedChanges(SaveChangesCompletedEventData eventData, int result)
    {
        try
        {
            return base.SavedChanges(eventData, result);
        }
        finally
        {
            // Runs in finally so the cache is emptied even when the base hook throws;
            // RemoveDefaultAfterSave does nothing while a deferral is open.
            SessionMemoryCache.RemoveDefaultAfterSave();
        }
    }

    /// <inheritdoc/>
    public override async ValueTask<int> SavedChangesAsync(SaveChangesCompletedEventData eventData, int result, System.Threading.CancellationToken cancellationToken = default)
    {
        try
        {
            return await base.SavedChangesAsync(eventData, result, cancellationToken);
        }
        finally
        {
            SessionMemoryCache.RemoveDefaultAfterSave();
        }
    }
}
