/*
 * Shows one torque-result message dialog at a time and runs the supplied completion callback when
 * the user confirms an accepted result. Each ShowAsync call takes over the shared current slot
 * under a lock and cancels the operation it replaces. A one-slot semaphore makes the
 * close-then-navigate steps run one call at a time. Cancelling an operation's token schedules a
 * close of its dialog on the main thread scheduler. Currency is rechecked after each await, and
 * the finally block clears the slot only if it still holds this operation.
 */
using System.Reactive.Concurrency;
using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.Logging;
using ReactiveUI;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Carries the evaluation to show and a callback that IsCurrent queries to learn whether the prompt
/// still applies.
/// </summary>
internal sealed record class TorqueResultPromptRequest(
	BteLastTorqueEvaluation Evaluation,
	Func<Boolean>          IsCurrent);

internal sealed class DeviceTaskTorqueResultPrompter
{
	/// <summary>
	/// Per-call state; Dialog is set once navigation returns and is later read by CloseAsync.
	/// </summary>
	sealed class PromptOperation(
		TorqueResultPromptRequest  request,
		CancellationTokenSource    cancellation)
	{
		public TorqueResultPromptRequest Request      { get; } = request;

		public CancellationTokenSource   Cancellation { get; } = cancellation;

		public MessageViewModel?         Dialog       { get; set; }
	}

	readonly IViewModelNavigator              navigator;
	readonly Func<ILogger>                    getLogger;
	readonly Func<CancellationToken>          getDisposeToken;
	readonly Func<Boolean>                    isSuppressed;
	readonly Func<CancellationToken, Task>    complete;
	readonly Lock                             stateLock;
	readonly SemaphoreSlim                    presentationGate;
	/// <summary>
	/// The operation that owns the prompt right now; it is read and written only under stateLock.
	/// </summary>
	PromptOperation?                          current;

	public DeviceTaskTorqueResultPrompter(
		IViewModelNavigator              navigator,
		Func<ILogger>                    getLogger,
		Func<CancellationToken>          getDisposeToken,
		Func<Boolean>                    isSuppressed,
		Func<CancellationToken, Task>    complete)
	{
		this.navigator          = navigator          ?? throw new ArgumentNullException(nameof(navigator));
		this.getLogger          = getLogger          ?? throw new ArgumentNullException(nameof(getLogger));
		this.getDisposeToken    = getDisposeToken    ?? throw new ArgumentNullException(nameof(getDisposeToken));
		this.isSuppressed       = isSuppressed       ?? throw new ArgumentNullException(nameof(isSuppressed));
		this.complete           = complete           ?? throw new ArgumentNullException(nameof(complete));
		stateLock               = new Lock();
		presentationGate        = new SemaphoreSlim(1, 1);
	}

	public async Task ShowAsync(TorqueResultPromptRequest request)
	{
		ArgumentNullException.ThrowIfNull(request);
		var operation = new PromptOperation(
			request,
			CancellationTokenSource.CreateLinkedTokenSource(getDisposeToken()));
		PromptOperation? previous;
		using (stateLock.EnterScope())
		{
			previous           = current;
			current            = operation;
		}
		// Cancelling the replaced operation fires its registered callback, which closes that
		// operation's dialog if one is open.
		CancelOperation(previous);
		var cancellationToken  = operation.Cancellation.Token;
		// The static lambda gets owner and operation through the tuple state instead of capturing
		// them; disposing the registration at method exit unregisters it.
		using var cancellationObservation
			= cancellationToken.Register(static state =>
				{
					var (owner, operation) = ((DeviceTaskTorqueResultPrompter Owner, PromptOperation Operation))state!;
					RxApp.MainThreadScheduler.Schedule(() => owner.CloseAsync(operation)
							.RunAndForget(ex => owner.getLogger().LogWarning(ex, "BTE torque result cancellation failed")));
				},
				(this, operation));
		try
		{
			// The wait is cancellable, so a newer request can abandon a call still queued behind
			// another presentation.
			await presentationGate.WaitAsync(cancellationToken);
			try
			{
				if (false == IsCurrent(operation) || true == isSuppressed())
				{
					return;
				}
				// Any open message dialog is closed first; the check is repeated because this
				// await lets another call replace the operation.
				await navigator.CloseAny<MessageViewModel>(cancellationToken);
				if (false == IsCurrent(operation) || true == isSuppressed())
				{
					return;
				}
				operation.Dialog   = await navigator.Navigate<MessageViewModel, MessageViewModel.Parameter>(
					CreateParameter(request.Evaluation),
					null,
					cancellationToken);
			}
			finally
			{
				// The gate is released before waiting for the user's answer, so a newer request
				// can take over while this dialog stays open.
				presentationGate.Release();
			}
			if (null == operation.Dialog)
			{
				getLogger().LogWarning("BTE torque result dialog was not presented");
				return;
			}
			// If the operation was superseded during navigation, the dialog that was just shown is
			// closed at once.
			if (false == IsCurrent(operation))
			{
				await CloseAsync(operation);
				return;
			}
			// Completion needs all three: a true Result, still current after the wait, and an
			// accepted status; confirming ReworkRequiredOver does nothing further.
			var shouldCompleteTask = true == await operation.Dialog.Result
				&& IsCurrent(operation)
				&& request.Evaluation.Status is BteLastTorqueStatus.Accepted
					or BteLastTorqueStatus.AcceptedWithReview;
			if (shouldCompleteTask)
			{
				// The dispose token is passed rather than the operation token, so a later
				// ShowAsync or Cancel does not cancel completion.
				await complete(getDisposeToken());
			}
		}
		catch (OperationCanceledException)
				when (cancellationToken.IsCancellationRequested)
		{
			await CloseAsync(operation);
		}
		catch (Exception ex)
		{
			getLogger().LogWarning(ex, "BTE torque result presentation failed");
		}
		finally
		{
			// A newer operation may already own the slot; clearing it unconditionally would lose
			// that operation.
			using (stateLock.EnterScope())
			{
				if (current == operation)
				{
					current     = null;
				}
			}
			operation.Cancellation.Dispose();
		}
	}

	/// <summary>
	/// Empties the slot and cancels its operation, which triggers that operation's registered
	/// close.
	/// </summary>
	public void Cancel()
	{
		PromptOperation? operation;
		using (stateLock.EnterScope())
		{
			operation     = current;
			current       = null;
		}
		CancelOperation(operation);
	}

	Boolean IsCurrent(PromptOperation operation)
	{
		using (stateLock.EnterScope())
		{
			return current == operation
				&& false == operation.Cancellation.IsCancellationRequested
				&& true == operation.Request.IsCurrent();
		}
	}

	static void CancelOperation(PromptOperation? operation)
	{
		if (null == operation)
		{
			return;
		}
		try
		{
			operation.Cancellation.Cancel();
		}
		catch (ObjectDisposedException)
		{
		}
	}

	/// <summary>
	/// Returns without closing when there is no dialog, its result has already completed, or a
	/// progress view is open; close errors are logged.
	/// </summary>
	async Task CloseAsync(PromptOperation operation)
	{
		var dialog         = operation.Dialog;
		if (true == (dialog?.Result?.IsCompleted ?? true))
		{
			return;
		}
		if (navigator.IsAnyOpen<ProgressViewModel>())
		{
			return;
		}
		try
		{
			await navigator.Close(dialog!);
		}
		catch (Exception ex)
		{
			getLogger().LogWarning(ex, "BTE torque result dialog could not be closed");
		}
	}

	/// <summary>
	/// Maps the status to title, text and confirm label; Void gets no confirm button, and any other
	/// status throws, which ShowAsync logs.
	/// </summary>
	static MessageViewModel.Parameter CreateParameter(BteLastTorqueEvaluation evaluation)
	{
		var (title, message, confirm) = evaluation.Status switch
		{
			BteLastTorqueStatus.Accepted
				=> (AppResources.BteTorqueAcceptedTitle, AppResources.BteTorqueAcceptedMessage,
					AppResources.Complete),
			BteLastTorqueStatus.AcceptedWithReview
				=> (AppResources.BteTorqueAcceptedTitle, AppResources.BteTorqueAcceptedWithReviewMessage,
					AppResources.Complete),
			BteLastTorqueStatus.ReworkRequiredUnder
				=> (AppResources.BteTorqueBelowTargetTitle,
					FormatValues(AppResources.BteTorqueBelowTargetMessageFormat, evaluation),
					AppResources.BteKeepGoing),
			BteLastTorqueStatus.ReworkRequiredOver
				=> (AppResources.BteTorqueReworkRequiredTitle,
					FormatValues(AppResources.BteTorqueReworkRequiredMessageFormat, evaluation),
					AppResources.BteEvaluate),
			BteLastTorqueStatus.Void
				=> (AppResources.BteTorqueUnableToEvaluateTitle, AppResources.BteTorqueUnableToEvaluateMessage,
					null),
			_ => throw new ArgumentOutOfRangeException(nameof(evaluation), evaluation.Status,
					"No torque result to present")
		};
		return new MessageViewModel.Parameter
		{
			MessageTitle                 = title,
			MessageText                  = message,
			HasConfirmButton             = null != confirm,
			ConfirmationButtonText       = confirm,
			DismissButtonText            = AppResources.Dismiss,
			IsConfirmButtonDestructiveStyle = false
		};
	}

	/// <summary>
	/// Format placeholders 0 to 3 receive the peak torque, its unit, the target and the target
	/// unit.
	/// </summary>
	static string FormatValues(string format, BteLastTorqueEvaluation evaluation)
	{
		return String.Format(format,
			SnapOnWrenchTorqueQuantizer.Format(evaluation.PeakTorque),
			evaluation.UnitDisplay,
			SnapOnWrenchTorqueQuantizer.Format(evaluation.TargetValue),
			evaluation.TargetUnitDisplay);
	}
}
