/*
 * Lists queued server-update jobs with Conflict status, lets the user discard them all, and
 * reports through Result whether the queue ended up empty and unblocked. Initialize loads the
 * list, and while the view is activated each QueueChanged event reloads it. Discarding asks for
 * confirmation, discards every conflicting job behind a progress display, waits for the queue to
 * settle, records the outcome and closes. Result completes only when Dispose runs, with the
 * recorded outcome.
 */
using DynamicData;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.ViewModels;

public sealed class SyncErrorListViewModel : ViewModelWithBackStack<ViewModelBackStackParameter, bool>
{
    /// <summary>
    /// Continuations run asynchronously, so code awaiting Result does not run inline inside
    /// Dispose's TrySetResult.
    /// </summary>
    private readonly TaskCompletionSource<bool> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly SourceList<SyncError> syncErrors = new();
    private readonly IServerUpdateQueueService queueService;
    private readonly IMainThread mainThread;
    private readonly IMessagePresenter messagePresenter;
    /// <summary>
    /// Stays false unless the discard path completes, so closing any other way yields false.
    /// </summary>
    private bool resultValue;

    public SyncErrorListViewModel(IViewModelNavigator navigator, IServerUpdateQueueService queueService, IMainThread mainThread, IMessagePresenter messagePresenter)
        : base(navigator)
    {
        ArgumentNullException.ThrowIfNull(queueService);
        this.queueService = queueService;
        ArgumentNullException.ThrowIfNull(mainThread);
        this.mainThread = mainThread;
        ArgumentNullException.ThrowIfNull(messagePresenter);
        this.messagePresenter = messagePresenter;

        // Commands
        CloseWindowCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoCloseWindowAsync));
        DiscardErrorsCommand = ReactiveCommand.CreateFromTask(DoDiscardErrorsAsync);
    }

    public override Task<bool> Result => result.Task;

    public IObservableList<SyncError> SyncErrors => syncErrors;

    public ReactiveCommand<Unit, Unit> CloseWindowCommand { get; }
    public ReactiveCommand<Unit, Unit> DiscardErrorsCommand { get; }

    public override void Dispose()
    {
        // TrySetResult does not throw if Dispose runs more than once; the first value wins.
        result.TrySetResult(resultValue);
        base.Dispose();
    }

    public override Task Initialize(CancellationToken ct = default)
    {
        LoadSyncErrors();

        return Task.CompletedTask;
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // The handler is detached when the activation disposables are disposed, so reloads happen
        // only while the view is active.
        Observable.FromEventPattern<EventHandler<EventArgs>, EventArgs>(
            eventHandler => queueService.QueueChanged += eventHandler,
            eventHandler => queueService.QueueChanged -= eventHandler)
            .Subscribe(_ => OnQueueChanged())
            .DisposeWith(disposables);
    }

    public Task ShowErrorDetailsAsync(SyncError error, CancellationToken ct = default)
    {
        Logger.LogInformation("TODO: show error details");

        return Task.CompletedTask;
    }

    private void LoadSyncErrors()
    {
        // A job with no Description shows its Type instead, and a missing error message gets a
        // generic text.
        var syncErrors = GetFailedJobs()
            .Select(it => new SyncError
            {
                Description = it.Description ?? it.Type,
                ErrorMessage = it.ErrorMessage ?? "An unspecified error occurred"
            })
            .ToArray();

        this.syncErrors.Set(syncErrors);
    }

    private async Task DoDiscardErrorsAsync(CancellationToken ct = default)
    {
        var confirm = await messagePresenter.Present("Please confirm you wish to discard all pending updates", true, "Discard", "Cancel", null, ct);
        // A null presenter result or a declined prompt returns early, leaving the queue and
        // resultValue untouched.
        if (confirm is null || !await confirm.Result)
            return;

        var failedJobs = GetFailedJobs().ToArray();
        // The progress display appears only when there are jobs to discard; the result is still
        // computed when there are none.
        if (failedJobs.Any())
        {
            await using var pc = await Navigator.DisplayProgressAsync(null, ct);
            pc.Report(AppResources.DiscardingUpdates);
            // All discards are started together and awaited as a group.
            await Task.WhenAll(failedJobs.Select(it => queueService.Discard(it, true)));
            // Waiting here lets PendingJobsCount and IsQueueBlocked reflect the queue after the
            // discards have been processed.
            await queueService.WhenQueueIsEmptyOrBlocked(ct);
        }

        // based on if update queue is still blocked we set the return result of this view so the backstack handling knows
        // if it can continue with backstack setup or not
        resultValue = queueService.PendingJobsCount == 0 && !queueService.IsQueueBlocked;

        await DoCloseWindowAsync(ct);
    }

    private Task DoCloseWindowAsync(CancellationToken ct = default)
    => Navigator.Close(this, ct: ct);

    private void OnQueueChanged()
    {
        // The reload is posted to the main thread rather than run on the thread that raised the
        // event.
        mainThread.BeginInvokeOnMainThread(LoadSyncErrors);
    }

    /// <summary>
    /// Only jobs with Conflict status, oldest Created first; recomputed from QueuedJobs on each
    /// call.
    /// </summary>
    private IEnumerable<ServerUpdateJob> GetFailedJobs()
        => queueService.QueuedJobs
            .Where(it => it.Status == ServerUpdateStatus.Conflict)
            .OrderBy(it => it.Created);
}
