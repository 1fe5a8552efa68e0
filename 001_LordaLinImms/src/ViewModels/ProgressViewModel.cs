/*
 * Shown while an operation runs. Progress takes ProgressUpdate values and copies them into
 * reactive properties; as a Progress<T>, it posts to the synchronization context captured at
 * construction. GetCancellationToken hands out a fresh token and shows the cancel button.
 * CancelCommand and Dispose both cancel and drop the current token source.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class ProgressViewModel : ViewModel
{
    private readonly IAnalyticsManager analyticsManager;
    private CancellationTokenSource? progressCancellationTokenSource;
    /// <summary>
    /// Set to 1 while a cancel is running and reset to 0 afterwards, using Interlocked.
    /// </summary>
    private int cancelInProgress;

    /// <summary>
    /// The current progress update system.
    /// </summary>
    public IProgress<ProgressUpdate> Progress { get; }

    public IConfirmationPresenter ConfirmationPresenter { get; }
    public ISynchronizationState SynchronizationState { get; }
    public IHasUserSession HasUserSession { get; }

    [Reactive]
    private bool displayCancelButton;

    [Reactive]
    private ProgressUpdate progressUpdate;

    [Reactive]
    private ProgressIndicatorStyle indicatorStyle;

    /// <summary>
    /// Gets the command to cancel the current progress operation.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    public ProgressViewModel(
        IAnalyticsManager analyticsManager,
        IConfirmationPresenter confirmationPresenter,
        ISynchronizationState synchronizationState,
        IHasUserSession hasUserSession)
    {
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        ConfirmationPresenter = confirmationPresenter ?? throw new ArgumentNullException(nameof(confirmationPresenter));
        SynchronizationState = synchronizationState ?? throw new ArgumentNullException(nameof(synchronizationState));
        HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));

        Progress = new Progress<ProgressUpdate>(update =>
        {
            ProgressUpdate = update;
            // A missing style falls back to the enum's default value.
            IndicatorStyle = update.IndicatorStyle.GetValueOrDefault();
        });

        CancelCommand = ReactiveCommand.CreateFromTask(
            DoCancelAsync,
            this.WhenAnyValue(it => it.DisplayCancelButton)
                .ObserveOn(RxApp.MainThreadScheduler));
    }

    public override void Dispose()
    {
        CancelAndDisposeToken();
        base.Dispose();
    }

    /// <summary>
    /// Each call cancels the token handed out before, so only the latest caller stays live.
    /// </summary>
    public CancellationToken GetCancellationToken()
    {
        DisplayCancelButton = true;
        CancelAndDisposeToken();
        progressCancellationTokenSource = new();
        return progressCancellationTokenSource.Token;
    }

    /// <summary>
    /// Cancels the current progress operation.
    /// </summary>
    private async Task DoCancelAsync()
    {
        // A second cancel arriving while one is running returns at once.
        if (Interlocked.Exchange(ref cancelInProgress, 1) == 1)
        {
            return; // already running
        }

        Logger.LogInformation("Progress was cancelled");

        try
        {
            DisplayCancelButton = false;
            // Replaces the whole update, so any secondary message is cleared.
            Progress?.Report(message: AppResources.Canceling);
            CancelAndDisposeToken();
            await analyticsManager.Add(GetType(), "CancelProgressView");
        }
        finally
        {
            Interlocked.Exchange(ref cancelInProgress, 0); // clear running state
        }
    }

    private void CancelAndDisposeToken()
    {
        progressCancellationTokenSource?.Cancel();
        progressCancellationTokenSource?.Dispose();
        progressCancellationTokenSource = null;
    }
}

/// <summary>
/// Mutable holder for one progress report; Progress is documented as a 0-100 percentage.
/// </summary>
public sealed class ProgressUpdate
{
    public string? Message { get; set; }
    public string? SecondaryMessage { get; set; }
    public string? KeepOpenMessage { get; set; }
    public string? StepLabel { get; set; }
    public int? Progress { get; set; }
    public ProgressIndicatorStyle? IndicatorStyle { get; set; }
}
