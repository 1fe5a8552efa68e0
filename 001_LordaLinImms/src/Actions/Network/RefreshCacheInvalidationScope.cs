using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// Defers whole-session cache clearing for explicit refresh actions until the
/// pull worker either completes successfully or exits without needing
/// invalidation.
/// </summary>
internal sealed class RefreshCacheInvalidationScope : IDisposable
{
    private readonly IDisposable defaultInvalidationDeferral = SessionMemoryCache.DeferDefaultInvalidation();
    private bool completed;
    private bool aborted;
    private bool clearDefaultCacheOnComplete;
    private bool disposed;

    public void Complete()
    {
        completed = true;
    }

    public void ClearDefaultCacheOnComplete()
    {
        clearDefaultCacheOnComplete = true;
    }

    public void AbortWithoutInvalidation()
    {
        aborted = true;
    }

    public void Dispose()
    {
        // Repeated disposal returns early, so the deferral is released and the cache cleared at
        // most once.
        if (disposed)
        {
            return;
        }

        disposed = true;
        // Released before the abort check, so the deferral ends on every first dispose, including
        // aborted runs.
        defaultInvalidationDeferral.Dispose();
        if (aborted)
        {
            return;
        }

        // Dispose without Complete counts as failure and clears the cache; abort takes precedence
        // over both flags.
        if (!completed || clearDefaultCacheOnComplete)
        {
            SessionMemoryCache.Default.RemoveAll();
        }
    }
}
