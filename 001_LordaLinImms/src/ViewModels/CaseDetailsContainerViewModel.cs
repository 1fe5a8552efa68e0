/*
 * Hosts the sections of a case's details screen as attached child view models and reloads them for
 * the current CaseId. A refresh first loads the main details and, if that asks for it, the drawing
 * list. It then hides the loading overlay and refreshes the other sections one at a time. Changing
 * CaseId swaps in a new replacement token source and cancels the old one, which stops a refresh
 * for the previous case. A semaphore makes overlapping refreshes run one after another, and after
 * each await a refresh checks that its case is still current before it goes on. Dispose removes
 * the token source, so refreshes started later return at once.
 */
using System.Collections.Immutable;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.ViewModels;

public sealed class CaseDetailsContainerViewModel : DeferredInitializationViewModel
{
    private const string DiagnosticEventType = "CaseDetailsContainer";

    public CaseDetailsViewModel CaseDetailsViewModel { get; }
    public CaseDetailsCustomFieldsViewModel CaseDetailsCustomFieldsViewModel { get; }
    public CaseDetailsPendingWorkViewModel CaseDetailsPendingWorkViewModel { get; }
    public CaseDrawingPinUpdateViewModel CaseDrawingPinUpdateViewModel { get; }
    public CaseDetailsCompletedWorkViewModel CaseDetailsCompletedWorkViewModel { get; }
    public CaseDeviceListViewModel CaseDeviceListViewModel { get; }
    public CaseRelatedTaskViewModel CaseRelatedTaskViewModel { get; }
    public CaseAdditionalDetailsViewModel CaseAdditionalDetailsViewModel { get; }

    private long caseId;

    public long CaseId
    {
        get => caseId;
        set
        {
            // Setting the same id again is a no-op, so it does not cancel a refresh already
            // running for that case.
            if (caseId == value) return;

            caseId = value;
            CancelAndResetCaseRefreshReplacementToken();
        }
    }

    /// <summary>
    /// Null only after Dispose. It is read and swapped with Volatile and Interlocked because the
    /// CaseId setter, refreshes and Dispose may touch it concurrently.
    /// </summary>
    private CancellationTokenSource? caseRefreshReplacementCancellationTokenSource = new();

    public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; }
    public IImmutableStack<ViewModelBackStackEntry>? SourceCaseListBackStack { get; set; }

    private readonly IEnumerable<IRefreshableViewModel> refreshableViewModels;

    public CaseDetailsContainerViewModel()
    {
        CaseDetailsViewModel = this.NewAttached<CaseDetailsViewModel>();
        CaseDetailsCustomFieldsViewModel = this.NewAttached<CaseDetailsCustomFieldsViewModel>();
        CaseDetailsPendingWorkViewModel = this.NewAttached<CaseDetailsPendingWorkViewModel>();
        CaseDrawingPinUpdateViewModel = this.NewAttached<CaseDrawingPinUpdateViewModel>();
        CaseDetailsCompletedWorkViewModel = this.NewAttached<CaseDetailsCompletedWorkViewModel>();
        CaseDeviceListViewModel = this.NewAttached<CaseDeviceListViewModel>();
        CaseRelatedTaskViewModel = this.NewAttached<CaseRelatedTaskViewModel>();
        CaseAdditionalDetailsViewModel = this.NewAttached<CaseAdditionalDetailsViewModel>();

        // Sets the order of the secondary refresh. CaseDetailsViewModel is left out because it is
        // refreshed first, on its own.
        refreshableViewModels =
        [
            CaseDeviceListViewModel,
            CaseDetailsCustomFieldsViewModel,
            CaseDetailsPendingWorkViewModel,
            CaseDrawingPinUpdateViewModel,
            CaseDetailsCompletedWorkViewModel,
            CaseRelatedTaskViewModel,
            CaseAdditionalDetailsViewModel,
        ];
    }

    public override Task RefreshAsync(DataContext dc, CancellationToken ct = default) =>
        RefreshViewModelAsync(dc, ct);

    private async Task RefreshViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        // Taken before any await, so later checks can tell whether CaseId changed while this
        // refresh was waiting.
        var refreshCaseId = CaseId;
        var (refreshCancellationTokenSourceScope, replacementToken) = TryCreateRefreshCancellationTokenSource(ct);
        // A null scope means the container is disposed or its token source is gone, so there is
        // nothing to refresh.
        if (refreshCancellationTokenSourceScope == null)
        {
            return;
        }

        try
        {
            // Cancels on any of three triggers: the caller's token, disposal, or a change of case.
            var refreshCt = refreshCancellationTokenSourceScope.Token;

            try
            {
                // An overlapping reload queues behind the running one, which returns promptly once
                // its case is replaced.
                await RefreshViewModelSemaphore.WaitAsync(refreshCt);
            }
            catch (OperationCanceledException) when (IsContainerCancellationRequested(ct, replacementToken))
            {
                // Cancellation from disposal or a case change ends the refresh quietly.
                // Cancellation by the caller is rethrown, because the filter excludes it.
                return;
            }

            // This try starts only once the semaphore is held, so its finally releases only a slot
            // that was actually taken. A wait that was cancelled releases nothing.
            try
            {
                // The case may have changed while this refresh waited for the semaphore.
                if (!IsCurrentCaseDetailsRefresh(refreshCaseId, refreshCt))
                {
                    return;
                }

                // Every section gets the snapshot id rather than CaseId, so all of them load the
                // same case even if CaseId changes partway.
                CaseDetailsViewModel.CaseId = refreshCaseId;
                CaseDetailsViewModel.BackStack = BackStack;
                CaseDetailsViewModel.SourceCaseListBackStack = SourceCaseListBackStack ?? ImmutableStack<ViewModelBackStackEntry>.Empty;

                CaseDetailsCustomFieldsViewModel.EntityId = refreshCaseId;

                CaseDetailsPendingWorkViewModel.EntityId = refreshCaseId;
                CaseDetailsPendingWorkViewModel.BackStack = BackStack;

                CaseDrawingPinUpdateViewModel.EntityId = refreshCaseId;

                CaseDetailsCompletedWorkViewModel.EntityId = refreshCaseId;
                CaseDetailsCompletedWorkViewModel.BackStack = BackStack;

                CaseDeviceListViewModel.CaseId = refreshCaseId;
                CaseDeviceListViewModel.BackStack = BackStack;

                CaseRelatedTaskViewModel.CaseId = refreshCaseId;
                CaseRelatedTaskViewModel.BackStack = BackStack;

                CaseAdditionalDetailsViewModel.CaseId = refreshCaseId;

                RecordRefreshActivity(refreshCaseId, "CaseDetailsContainerViewModel.Refresh.Primary.Start");
                // The helper returns whether the drawing list also needs reloading.
                var shouldRefreshDrawingList = await DetailsSectionRefreshHelper.Default.RefreshAsync(
                    CaseDetailsViewModel,
                    dc,
                    refreshCt);
                if (!IsCurrentCaseDetailsRefresh(refreshCaseId, refreshCt))
                {
                    return;
                }

                if (shouldRefreshDrawingList)
                {
                    RecordRefreshActivity(refreshCaseId, "CaseDetailsContainerViewModel.Refresh.DrawingList.Start");
                    await DetailsSectionRefreshHelper.Default.RunAsync(
                        CaseDetailsViewModel,
                        sectionCt => CaseDetailsViewModel.RefreshDrawingListAsync(dc, sectionCt),
                        refreshCt);
                    if (!IsCurrentCaseDetailsRefresh(refreshCaseId, refreshCt))
                    {
                        return;
                    }
                }

                // The overlay is hidden once the main details are in, so the page is usable while
                // the secondary sections still load.
                DisplayLoadingOverlay = false;

                RecordRefreshActivity(refreshCaseId, "CaseDetailsContainerViewModel.Refresh.Secondary.Start");
                // Sections are refreshed one by one, with a check before each, so a case change
                // stops the loop between sections.
                foreach (var viewModel in refreshableViewModels)
                {
                    if (!IsCurrentCaseDetailsRefresh(refreshCaseId, refreshCt))
                    {
                        return;
                    }

                    RecordRefreshActivity(
                        refreshCaseId,
                        "CaseDetailsContainerViewModel.Refresh.Secondary.Model.Start",
                        viewModel.GetType().Name);
                    await DetailsSectionRefreshHelper.Default.RefreshAsync(viewModel, dc, refreshCt);
                }

                if (!IsCurrentCaseDetailsRefresh(refreshCaseId, refreshCt))
                {
                    return;
                }

                RecordRefreshActivity(refreshCaseId, "CaseDetailsContainerViewModel.Refresh.Completed");
            }
            catch (OperationCanceledException) when (IsContainerCancellationRequested(ct, replacementToken))
            {
            }
            finally
            {
                // Released even on early returns and exceptions, so the next queued refresh can
                // run.
                RefreshViewModelSemaphore.Release();
            }
        }
        finally
        {
            // The linked source is disposed on every exit path.
            refreshCancellationTokenSourceScope?.Dispose();
        }
    }

    public override void Dispose()
    {
        // Swapping in null makes later refreshes and CaseId changes do nothing. The old source is
        // then cancelled, which stops any refresh still running.
        CancelAndDisposeCaseRefreshReplacementToken(
            Interlocked.Exchange(ref caseRefreshReplacementCancellationTokenSource, null));
        base.Dispose();
    }

    private (CancellationTokenSource? CancellationTokenSource, CancellationToken CancellationToken) TryCreateRefreshCancellationTokenSource(CancellationToken ct)
    {
        var replacementTokenSource = Volatile.Read(ref caseRefreshReplacementCancellationTokenSource);
        if (replacementTokenSource == null)
        {
            // An already-cancelled token is returned so the tuple still has a value; callers stop
            // on the null source.
            return (null, new CancellationToken(canceled: true));
        }

        try
        {
            var replacementToken = replacementTokenSource.Token;
            return (CancellationTokenSource.CreateLinkedTokenSource(ct, DisposeToken, replacementToken), replacementToken);
        }
        catch (ObjectDisposedException)
        {
            // The source can be disposed between the read and reading Token, when a case change or
            // Dispose races with this call. That is treated like disposal.
            return (null, new CancellationToken(canceled: true));
        }
    }

    private void CancelAndResetCaseRefreshReplacementToken()
    {
        CancellationTokenSource? cancellationTokenSource;
        CancellationTokenSource replacementTokenSource;

        // Compare-and-swap loop: if another thread replaced the source first, the new one is
        // discarded and the swap is retried against the fresh value.
        while (true)
        {
            cancellationTokenSource = Volatile.Read(ref caseRefreshReplacementCancellationTokenSource);
            if (cancellationTokenSource == null)
            {
                return;
            }

            replacementTokenSource = new CancellationTokenSource();
            if (Interlocked.CompareExchange(ref caseRefreshReplacementCancellationTokenSource, replacementTokenSource, cancellationTokenSource) == cancellationTokenSource)
            {
                break;
            }

            replacementTokenSource.Dispose();
        }

        // The old source is cancelled only after the new one is published, so a refresh that
        // starts now links to the new token and is not cancelled by mistake.
        CancelAndDisposeCaseRefreshReplacementToken(cancellationTokenSource);
    }

    private static void CancelAndDisposeCaseRefreshReplacementToken(CancellationTokenSource? replacementTokenSource)
    {
        if (replacementTokenSource == null)
        {
            return;
        }

        try
        {
            // A concurrent Dispose may already have disposed this source, and then Cancel throws,
            // which is ignored.
            replacementTokenSource.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }

        replacementTokenSource.Dispose();
    }

    /// <summary>
    /// Still current only if this refresh is not cancelled, the container is not disposed, and
    /// CaseId still equals the snapshot.
    /// </summary>
    private bool IsCurrentCaseDetailsRefresh(long refreshCaseId, CancellationToken ct) =>
        !ct.IsCancellationRequested &&
        !DisposeToken.IsCancellationRequested &&
        CaseId == refreshCaseId;

    /// <summary>
    /// True only when the caller did not cancel but disposal or a case change did. Those are the
    /// cancellations the refresh absorbs.
    /// </summary>
    private bool IsContainerCancellationRequested(CancellationToken callerToken, CancellationToken replacementToken) =>
        !callerToken.IsCancellationRequested &&
        (DisposeToken.IsCancellationRequested || replacementToken.IsCancellationRequested);

    private void RecordRefreshActivity(long refreshCaseId, string name, string? modelName = null)
    {
        // The check skips building the log call when Information logging is off.
        if (Logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
        {
            Logger.LogInformation(
                "{DiagnosticEventType}.{Name}. CaseId={CaseId}, Model={Model}",
                DiagnosticEventType,
                name,
                refreshCaseId,
                modelName);
        }

        // The diagnostics record is written whatever the log level. It always carries the case id
        // and adds a Model property only when a section name is given.
        Diagnostics.AppRunDiagnosticsRecorder.RecordActivity(
            DiagnosticEventType,
            name,
            modelName == null
                ? AnalyticsEventProperties.WithId(refreshCaseId, nameof(CaseId))
                : AnalyticsEventProperties.WithProperty(
                    AnalyticsEventProperties.WithId(refreshCaseId, nameof(CaseId)),
                    "Model", // the property name the log line above uses
                    modelName),
            Diagnostics.AppRunActivityPersistence.Immediate);
    }
}
