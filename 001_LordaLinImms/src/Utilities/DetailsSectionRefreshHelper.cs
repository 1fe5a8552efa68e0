/*
 * Runs a details section refresh under a time limit, linking the caller's token with a timeout
 * token driven by an injectable TimeProvider. The timeout flag is cleared first; if the limit
 * expires while the caller has not cancelled, the view model is marked timed out, its loading
 * overlay is hidden, a warning is logged and false is returned.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.Logging;

using Logging = LordaLin.Imms.Diagnostics.Logging;

namespace LordaLin.Imms.Utilities;

public sealed class DetailsSectionRefreshHelper
{
    public static readonly TimeSpan DefaultSectionLoadTimeout = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Shared instance using the system clock and the ten-second limit.
    /// </summary>
    public static readonly DetailsSectionRefreshHelper Default = new();

    private readonly Microsoft.Extensions.Logging.ILogger logger = Logging.GetLogger<DetailsSectionRefreshHelper>();
    private readonly TimeProvider timeProvider;
    private readonly TimeSpan sectionLoadTimeout;

    public DetailsSectionRefreshHelper(TimeProvider? timeProvider = null, TimeSpan? sectionLoadTimeout = null)
    {
        // A supplied TimeProvider lets a fake clock fire the timeout without real waiting.
        this.timeProvider = timeProvider ?? TimeProvider.System;
        this.sectionLoadTimeout = sectionLoadTimeout ?? DefaultSectionLoadTimeout;
    }

    public Task<bool> RefreshAsync(IRefreshableViewModel viewModel, DataContext dc, CancellationToken ct = default)
        => RunAsync(viewModel, refreshCt => viewModel.RefreshAsync(dc, refreshCt), ct);

    public async Task<bool> RunAsync(IViewModel viewModel, Func<CancellationToken, Task> refresh, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(viewModel);
        ArgumentNullException.ThrowIfNull(refresh);

        // Cleared so a timeout from an earlier run does not carry into this one.
        if (viewModel is IDataLoadTimeoutViewModel timeoutViewModel)
            timeoutViewModel.DataLoadTimedOut = false;

        using CancellationTokenSource timeoutCts = new(sectionLoadTimeout, timeProvider);
        using CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);
        try
        {
            // Caller cancellation and all other exceptions propagate; only a timeout while the
            // caller's token is still uncancelled is caught.
            await refresh(linkedCts.Token);
            return true;
        }
        catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested && !ct.IsCancellationRequested)
        {
            PublishTimeoutState(viewModel);
            logger.LogWarning(
                "Details section {SectionTypeName} data load timed out after {Timeout}",
                viewModel.GetType().Name,
                sectionLoadTimeout);
            return false;
        }
    }

    /// <summary>
    /// Does nothing for view models that cannot show a timeout.
    /// </summary>
    private static void PublishTimeoutState(IViewModel viewModel)
    {
        if (viewModel is not IDataLoadTimeoutViewModel timeoutViewModel)
            return;

        timeoutViewModel.DataLoadTimedOut = true;
        // Hides the overlay so it does not stay visible after loading has stopped.
        if (viewModel is IDeferredInitializationViewModel deferredInitializationViewModel)
            deferredInitializationViewModel.DisplayLoadingOverlay = false;
    }
}
