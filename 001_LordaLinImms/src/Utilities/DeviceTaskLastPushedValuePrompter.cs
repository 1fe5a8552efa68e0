using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using ReactiveUI;

namespace LordaLin.Imms.Utilities;

internal sealed record LastPushedValuePromptKey(
    long TaskId,
    string SerialNumber,
    decimal TaskValue,
    SnapOnTorqueUnit TaskUnit,
    decimal RecordedValue,
    SnapOnTorqueUnit RecordedUnit);

internal sealed record LastPushedValuePromptScope(
    long TaskId,
    long? SyncId,
    IReadOnlyList<ExpectedTorqueEntry> ExpectedTorqueEntries,
    string DeviceName)
{
    /// <summary>
    /// Entries are compared element by element, so two scopes built from equal entry lists count as
    /// the same scope even when the list instances differ.
    /// </summary>
    public bool Equals(LastPushedValuePromptScope? other)
    {
        if (other is null || TaskId != other.TaskId || SyncId != other.SyncId)
        {
            return false;
        }

        if (!ExpectedTorqueEntries.SequenceEqual(other.ExpectedTorqueEntries))
        {
            return false;
        }

        return string.Equals(DeviceName, other.DeviceName, StringComparison.Ordinal);
    }

    public override int GetHashCode()
    {
        // Only the entry count goes into the hash; equal scopes always have equal counts, so this
        // stays consistent with Equals.
        return HashCode.Combine(TaskId, SyncId, ExpectedTorqueEntries.Count, DeviceName);
    }
}

/// <summary>
/// Describes one "tighten the fastener to the unaccepted pushed value" prompt for a scope.
/// </summary>
/// <param name="Key">The identity of the observed unaccepted value.</param>
/// <param name="Scope">The evaluation scope (task/sync/entries/device) this request was computed against.</param>
/// <param name="IsCurrent">Returns whether the captured logical scope is still the active one.</param>
/// <param name="PushToTool">
/// Pushes the expected torque to the tool. The cancellation token is linked to the coordinator's
/// own cancellation (scope change; dispose).
/// </param>
/// <param name="RequestReevaluation">Schedules a fresh runner evaluation.</param>
internal sealed record LastPushedValuePromptRequest(
    LastPushedValuePromptKey Key,
    LastPushedValuePromptScope Scope,
    Func<bool> IsCurrent,
    Func<CancellationToken, Task> PushToTool,
    Action RequestReevaluation);

/// <summary>
/// Shows at most one blocking last-pushed-value prompt per scope, cancels it on scope changes and
/// disposal, and remembers answered values until reset.
/// </summary>
internal sealed class DeviceTaskLastPushedValuePrompter
{
    private sealed record PromptOperation(
        LastPushedValuePromptRequest Request,
        CancellationTokenSource Cancellation);

    private readonly IMessagePresenter messagePresenter;
    private readonly Func<ILogger> getLogger;
    private readonly Func<CancellationToken> getDisposeToken;
    private readonly Lock stateLock = new();
    private readonly HashSet<LastPushedValuePromptKey> answered = new();
    private PromptOperation? inFlight;

    /// <summary>
    /// Coordinates one pending "tighten the fastener to the unaccepted pushed value" prompt per scope.
    /// </summary>
    /// <param name="messagePresenter">Shows the blocking message dialog.</param>
    /// <param name="getLogger">Returns the logger to use during dialog close.</param>
    /// <param name="getDisposeToken">Returns a token that cancels when the host disposes.</param>
    public DeviceTaskLastPushedValuePrompter(
        IMessagePresenter messagePresenter,
        Func<ILogger> getLogger,
        Func<CancellationToken> getDisposeToken)
    {
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
        this.getLogger = getLogger ?? throw new ArgumentNullException(nameof(getLogger));
        this.getDisposeToken = getDisposeToken ?? throw new ArgumentNullException(nameof(getDisposeToken));
    }

    /// <summary>
    /// Shows the prompt for the requested scope and resolves on confirmation/cancellation. A newer scope
    /// cancels the previous prompt and its push.
    /// </summary>
    public async Task ShowAsync(LastPushedValuePromptRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        PromptOperation operation;
        using (stateLock.EnterScope())
        {
            // A request for the scope already being shown is dropped, so one scope never opens a
            // second dialog.
            if (inFlight is not null && inFlight.Request.Scope.Equals(request.Scope))
            {
                return;
            }

            if (inFlight is not null)
            {
                // The older prompt is cancelled under the lock, before the new operation replaces
                // it. Its awaits then throw and close its dialog.
                inFlight.Cancellation.Cancel();
            }

            // The token cancels on a scope change or when the host disposes, whichever comes
            // first.
            CancellationTokenSource scopeCts = CancellationTokenSource.CreateLinkedTokenSource(getDisposeToken());
            operation = new PromptOperation(request, scopeCts);
            inFlight = operation;
        }

        MessageViewModel? viewModel = null;

        try
        {
            // OK/Cancel, with OK as the preferred answer.
            Task<MessageViewModel?> showTask = messagePresenter.Present(
                "Set Torque Value",
                $"Expected torque: {request.Key.TaskValue} {request.Key.TaskUnit}\nActual torque: {request.Key.RecordedValue} {request.Key.RecordedUnit}\nTighten the fastener to the recorded/pushed actual torque, then complete the push.",
                hasConfirmButton: true,
                isConfirmButtonDestructiveStyle: false,
                isConfirmButtonPreferredAction: true);

            bool confirmed;
            try
            {
                // If cancellation fires before the dialog is shown, viewModel stays null and the
                // cancel path dismisses the dialog once it appears.
                viewModel = await showTask.WaitAsync(operation.Cancellation.Token).ConfigureAwait(true);
                confirmed = viewModel is not null &&
                    await viewModel.Result.WaitAsync(operation.Cancellation.Token).ConfigureAwait(true);
            }
            catch (OperationCanceledException)
            {
                if (viewModel is null)
                {
                    _ = DismissWhenShownAsync(showTask);
                }

                await CloseCanceledAsync(viewModel, request).ConfigureAwait(true);
                throw;
            }

            if (confirmed)
            {
                // Checks by reference that this operation is still in flight. If a newer scope,
                // Cancel or Reset replaced it while the dialog was open, the push is skipped.
                if (!TryMarkAnswered(operation))
                {
                    return;
                }

                await request.PushToTool(operation.Cancellation.Token).ConfigureAwait(true);
                request.RequestReevaluation();
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown here so the general handler below does not log it as a push
            // failure.
            throw;
        }
        catch (Exception exception)
        {
            getLogger()?.LogError(exception, "Failed to push the last pushed/recorded value to the BTE tool");
        }
        finally
        {
            using (stateLock.EnterScope())
            {
                // Clears the slot only if it still holds this operation. Otherwise a newer prompt
                // that replaced this one would be dropped.
                if ((object?)inFlight == (object)operation)
                {
                    inFlight = null;
                }
            }
        }
    }

    /// <summary>
    /// Cancels an in-flight prompt so the confirm path never runs after teardown (app disposal, etc.).
    /// </summary>
    public void Cancel()
    {
        CancelCore(null);
    }

    /// <summary>
    /// Cancels an in-flight prompt when its captured scope differs from the given current one.
    /// </summary>
    public void CancelIfScopeChanged(LastPushedValuePromptScope scope)
    {
        CancelCore(scope);
    }

    /// <summary>
    /// Forgets the answered values and the in-flight prompt.
    /// </summary>
    public void Reset()
    {
        using (stateLock.EnterScope())
        {
            answered.Clear();
            // The in-flight prompt is not cancelled here. If it is later confirmed,
            // TryMarkAnswered fails because inFlight no longer matches, so no push happens.
            inFlight = null;
        }
    }

    private void CancelCore(LastPushedValuePromptScope? keepScope)
    {
        CancellationTokenSource cancellation;
        using (stateLock.EnterScope())
        {
            // A null keepScope cancels whatever is in flight. An equal scope leaves the prompt
            // running.
            if (inFlight is null || (keepScope is not null && inFlight.Request.Scope.Equals(keepScope)))
            {
                return;
            }

            cancellation = inFlight.Cancellation;
            inFlight = null;
        }

        try
        {
            // Cancel runs outside the lock, so callbacks registered on the token cannot run while
            // the lock is held. A source that is already disposed is ignored.
            cancellation.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private bool TryMarkAnswered(PromptOperation operation)
    {
        using (stateLock.EnterScope())
        {
            if ((object?)inFlight != (object)operation)
            {
                return false;
            }

            answered.Add(operation.Request.Key);
            return true;
        }
    }

    private async Task DismissWhenShownAsync(Task<MessageViewModel?> showTask)
    {
        try
        {
            MessageViewModel? shown = await showTask.ConfigureAwait(true);
            if (shown?.Result is { IsCompleted: false })
            {
                await shown.DismissCommand.Execute();
            }
        }
        catch (Exception exception)
        {
            getLogger().LogWarning(exception, "BTE last pushed value prompt could not be closed");
        }
    }

    private async Task CloseCanceledAsync(MessageViewModel? dialog, LastPushedValuePromptRequest request)
    {
        // The dialog is dismissed only if it is still open. A result that has already completed
        // needs no close.
        if (dialog?.Result is { IsCompleted: false })
        {
            try
            {
                await dialog.DismissCommand.Execute();
            }
            catch (Exception exception)
            {
                getLogger().LogWarning(exception, "BTE last pushed value prompt could not be closed");
            }
        }

        // Runs even when no dialog was shown, so the runner re-checks the value after any
        // cancellation.
        request.RequestReevaluation();
    }
}
