namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Coordinates initial detail refreshes so disposed instances do not start new work while private queues drain.
/// </summary>
internal sealed class CaseDetailsInitialRefreshCoordinator
{
    private readonly SemaphoreSlim refreshSemaphore = new(1, 1);

    /// <summary>
    /// Starts an initial refresh only after all previously admitted refresh work has completed.
    /// </summary>
    /// <param name="refresh">The work to run under the refresh gate.</param>
    /// <param name="ct">Cancellation token.</param>
    public async Task RunAsync(Func<CancellationToken, Task> refresh, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(refresh);

        // A cancelled wait throws before entering, so Release is reached only after a successful
        // wait.
        await refreshSemaphore.WaitAsync(ct);

        try
        {
            await refresh(ct);
        }
        finally
        {
            // Released even when the refresh throws, so one failure cannot block every later
            // refresh.
            refreshSemaphore.Release();
        }
    }
}
