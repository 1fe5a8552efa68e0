/*
 * Runs one network download action and exposes its outcome as a single task that ends true, false
 * or cancelled. DownloadFile records the action, ties the caller's token to that task, subscribes
 * to the event bus and starts DoDownloadFileAsync in the background. DoDownloadFileAsync shows a
 * progress view around ExecuteFileDownloadAsync when a message is given. When an interactive
 * action fails as unauthorized, the task stays pending and UserAuthenticated restarts the attempt
 * after the monitor reports a login. A reauthentication-cancel or interactive network-unavailable
 * event ends it with false instead, and Dispose detaches every hook and completes a pending task
 * with false.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using System;
using System.Threading.Tasks;
using System.Threading;
using LordaLin.Imms.Actions;
namespace LordaLin.Imms.Utilities;

public sealed class FileDownloadManager : IDisposable
{
    /// <summary>
    /// The one outcome shared by every attempt. Continuations run asynchronously, so completing it
    /// from an event handler or callback does not run the awaiting caller's code inline.
    /// </summary>
    private readonly TaskCompletionSource<bool> result = new (TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly IViewModelNavigator navigator;
    private readonly INetworkActionExecutor networkActionExecutor;
    private readonly INetworkActionMonitor networkActionMonitor;
    private readonly IEventBus eventBus;
    private INetworkAction? action;
    private string? message;
    private bool userAuthenticatedEventHandlerAdded;
    /// <summary>
    /// Set when an interactive attempt ended as unauthorized. While it is true, a null outcome
    /// leaves the task pending rather than cancelling it.
    /// </summary>
    private bool waitingForAuthentication;
    /// <summary>
    /// Kept for retries started by UserAuthenticated, which use this overall token rather than the
    /// per-attempt token.
    /// </summary>
    private CancellationToken downloadCancellationToken;
    private CancellationTokenRegistration downloadCancellationRegistration;

    public Exception? LastException { get; private set; }

    public bool FileDownloadCancelled => result.Task.IsCanceled;

    public FileDownloadManager(
        IViewModelNavigator navigator,
        INetworkActionExecutor networkActionExecutor,
        INetworkActionMonitor networkActionMonitor,
        IEventBus eventBus)
    {
        ArgumentNullException.ThrowIfNull(navigator);
        ArgumentNullException.ThrowIfNull(networkActionExecutor);
        ArgumentNullException.ThrowIfNull(networkActionMonitor);
        ArgumentNullException.ThrowIfNull(eventBus);
        this.navigator = navigator;
        this.networkActionExecutor = networkActionExecutor;
        this.networkActionMonitor = networkActionMonitor;
        this.eventBus = eventBus;
    }

    public Task<bool> DownloadFile(INetworkAction networkAction, string? downloadMessage = null, CancellationToken ct = default, CancellationToken attemptCt = default)
    {
        action = networkAction ?? throw new ArgumentNullException(nameof(networkAction));
        message = downloadMessage;
        downloadCancellationToken = ct;
        // Cancels the shared task as soon as the overall token fires, even if the running attempt
        // is not watching that token.
        downloadCancellationRegistration = ct.Register(() => result.TrySetCanceled(ct));
        // Releases the registration once the task completes in any way: success, false, cancel or
        // Dispose.
        result.Task.ContinueWith(_ => DisposeDownloadCancellationRegistration(), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
        // Lets OnNetworkUnavailable and OnReAuthenticationCanceled receive bus events for this
        // download.
        eventBus.Subscribe(this);
        // The first attempt prefers the attempt token when it can be cancelled and otherwise falls
        // back to the overall token. The returned task does not wait for this call.
        TaskExtensions.RunAndForget(DoDownloadFileAsync(attemptCt.CanBeCanceled ? attemptCt : ct));
        return result.Task;
    }

    /// <summary>
    /// Completes a still-pending task with false, so a caller awaiting DownloadFile is not left
    /// hanging after disposal.
    /// </summary>
    public void Dispose()
    {
        if (userAuthenticatedEventHandlerAdded)
        {
            networkActionMonitor.RemoveEventHandler(UserAuthenticated);
        }

        eventBus.Unsubscribe(this);
        DisposeDownloadCancellationRegistration();
        result.TrySetResult(false);
    }

    public static async Task<bool> ConfirmDownload(IViewModelNavigator navigator, long size, ViewPresenterOptions? options = null, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(navigator);
        var confirmWnd = await navigator.NavigateMessage(new MessageViewModel.Parameter
        {
            MessageText = $"{string.Format(AppResources.TheFileIsInSize, size.GetFileSize())} {AppResources.WouldYouLikeToDownloadQuestion}",
            HasConfirmButton = true
        }, options, ct);

        // A missing message view counts as a refusal. Otherwise the user's button choice is the
        // result.
        return confirmWnd is not null && await confirmWnd.Result;
    }

    /// <summary>
    /// Checks run in a fixed order: an unsupported size shows a message and returns false, then a
    /// size above the warning threshold needs confirmation. Only after both checks pass is a
    /// manager created. It is disposed after the download task completes.
    /// </summary>
    public static async Task<bool> DownloadFileAsync(
        INetworkAction action,
        long size,
        string? message,
        IViewModelNavigator navigator,
        INetworkActionExecutor networkActionExecutor,
        INetworkActionMonitor networkActionMonitor,
        IEventBus eventBus,
        CancellationToken ct)
    {
        if (!FileSizePolicy.IsSupportedSize(size))
        {
            await navigator.NavigateMessage(FileSizePolicy.GetUnsupportedFileSizeMessage(AppResources.File, size), null, null, ct);
            return false;
        }

        if (size > AppConstants.FileWarningSize && !await ConfirmDownload(navigator, size, ct: ct))
        {
            return false;
        }

        using FileDownloadManager download = new (navigator, networkActionExecutor, networkActionMonitor, eventBus);
        return await download.DownloadFile(action, message, ct);
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnNetworkUnavailable(NetworkUnavailableEvent @event)
    {
        SetResultOnInteractiveNetworkUnavailable(@event);
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnReAuthenticationCanceled(ReAuthenticationCanceledEvent @event)
    {
        result.TrySetResult(false);
    }

    private async Task DoDownloadFileAsync(CancellationToken ct = default)
    {
        // The flag keeps a retry from registering the login handler a second time.
        if (!userAuthenticatedEventHandlerAdded)
        {
            networkActionMonitor.AddEventHandler(UserAuthenticated);
            userAuthenticatedEventHandlerAdded = true;
        }

        // Each attempt starts out not waiting. ExecuteFileDownloadAsync sets the flag again only
        // if this attempt is unauthorized.
        waitingForAuthentication = false;

        // Without a message, no progress view is shown and the outcome goes straight to SetResult.
        if (string.IsNullOrWhiteSpace(message))
        {
            SetResult(await ExecuteFileDownloadAsync(ct));
            return;
        }

        ProgressContext? pc = null;
        bool? downloadResult;
        try
        {
            pc = await navigator.DisplayProgressAsync(ct: ct);
            pc.Report(message);
            // The progress view's own token lets the user cancel, replacing the caller's attempt
            // token for this run; when no progress view was shown, the attempt token stays.
            downloadResult = await ExecuteFileDownloadAsync(pc.ViewModel?.GetCancellationToken() ?? ct);
        }
        catch (OperationCanceledException)
        {
            // Cancelling the progress view or the token becomes a null outcome, which SetResult
            // turns into cancellation unless a login is awaited.
            downloadResult = null;
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
            downloadResult = false;
        }
        finally
        {
            // Null when showing the progress view failed.
            if (pc is not null)
            {
                await pc.DisposeAsync();
            }
        }

        SetResult(downloadResult);
    }

    /// <summary>
    /// Maps the action's outcome to true on success and false on any other failure. A null result
    /// means cancellation or, for an interactive unauthorized failure, waiting for a login.
    /// LastException is cleared first, so it only describes this attempt.
    /// </summary>
    private async Task<bool?> ExecuteFileDownloadAsync(CancellationToken ct)
    {
        LastException = null;
        try
        {
            await networkActionExecutor.Run(action!, ct);
        }
        catch (UnauthorizedOperationCanceledException)
        {
            if (action!.ActionType != NetworkActionType.Interactive)
            {
                // A non-interactive action cannot wait for a login, so being unauthorized is a
                // plain failure.
                return false;
            }

            waitingForAuthentication = true;
            return null;

        }
        catch (OperationCanceledException)
        {
            return null;
        }
        catch (Exception ex)
        {
            LastException = ex;
            ExceptionHandler.OnIgnoredException(ex);
            return false;
        }

        return true;
    }

    private void SetResult(bool? downloadResult)
    {
        // A null outcome while waiting for authentication leaves the task pending, so a later
        // login can still complete it.
        if (downloadResult is null)
        {
            if (waitingForAuthentication)
            {
                return;
            }

            result.TrySetCanceled();
            return;
        }

        result.TrySetResult(downloadResult.Value);
    }

    private void SetResultOnInteractiveNetworkUnavailable(NetworkUnavailableEvent @event)
    {
        // Non-interactive events are ignored. An interactive one ends any wait for a login and
        // completes the task with false.
        if (!@event.Interactive)
        {
            return;
        }

        waitingForAuthentication = false;
        result.TrySetResult(false);
    }

    private void UserAuthenticated(object? sender, EventArgs? eventArgs)
    {
        // Logins that arrive when no attempt is waiting, or after the task has completed, are
        // ignored.
        if (!waitingForAuthentication || result.Task.IsCompleted)
        {
            return;
        }

        waitingForAuthentication = false;
        TaskExtensions.RunAndForget(DoDownloadFileAsync(downloadCancellationToken));
    }

    private void DisposeDownloadCancellationRegistration()
    {
        downloadCancellationRegistration.Dispose();
    }
}
