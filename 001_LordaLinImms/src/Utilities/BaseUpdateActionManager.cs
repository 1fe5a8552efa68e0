/*
 * Runs update actions after a cancellation check and an awaited LogMemoryEvent post. A
 * ServerUpdateSnapshotRejectedException is swallowed. Failures that IsHandledLocalUpdateFailure
 * accepts are logged, optionally crash-tracked and shown to the user as a message. The generic
 * overload returns default in both cases. Other exceptions propagate to the caller.
 */
using System.Runtime.CompilerServices;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

public abstract class BaseUpdateActionManager<TModel> : BaseActionManager<TModel>
	where TModel : BaseUpdateModel
{
	protected IViewModelNavigator Navigator { get; }

	protected BaseUpdateActionManager(
		IDataActionExecutor dataActionExecutor,
		IFileManager fileManager,
		IHasUserSession hasUserSession,
		IServerUpdateSnapshotProcessor serverUpdateSnapshotProcessor,
		IEventBus eventBus,
		IViewModelNavigator navigator)
		: base(dataActionExecutor, fileManager, hasUserSession, serverUpdateSnapshotProcessor, eventBus)
	{
		Navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
	}

	protected async Task ExecuteWithLocalUpdateConflictHandlingAsync(
		Func<CancellationToken, Task> action,
		string logMessage,
		CancellationToken ct,
		params object[] logArgs)
	{
		// Cancellation is checked before anything is posted or run.
		ct.ThrowIfCancellationRequested();
		// Awaited, so the action starts only after the post completes.
		await EventBus.Post(new LogMemoryEvent());
		try
		{
			// A rejected snapshot ends the call with no log, tracking or message.
			await action(ct);
		}
		catch (ServerUpdateSnapshotRejectedException)
		{
		}
		catch (Exception ex) when (ex.IsHandledLocalUpdateFailure())
		{
			Logger.LogError(ex, logMessage, logArgs);
			TrackHandledLocalUpdateFailure(ex);
			await Navigator.NavigateMessage(GetHandledLocalUpdateFailureMessage(ex), ct: ct);
		}
	}

	protected async Task<TResult> ExecuteWithLocalUpdateConflictHandlingAsync<TResult>(
		Func<CancellationToken, Task<TResult>> action,
		string logMessage,
		CancellationToken ct,
		params object[] logArgs)
	{
		ct.ThrowIfCancellationRequested();
		await EventBus.Post(new LogMemoryEvent());
		try
		{
			return await action(ct);
		}
		catch (ServerUpdateSnapshotRejectedException)
		{
			// Returns null or zero, which the caller cannot tell apart from the same value
			// returned by a successful action.
			return default!;
		}
		catch (Exception ex) when (ex.IsHandledLocalUpdateFailure())
		{
			Logger.LogError(ex, logMessage, logArgs);
			TrackHandledLocalUpdateFailure(ex);
			await Navigator.NavigateMessage(GetHandledLocalUpdateFailureMessage(ex), ct: ct);
			return default!;
		}
	}

	private void TrackHandledLocalUpdateFailure(Exception exception)
	{
		// ShouldTrackError false suppresses tracking. Failures that carry crash properties are
		// tracked with the session and those properties, and all others are tracked bare.
		if (exception is IHandledLocalUpdateFailure { ShouldTrackError: false })
			return;

		if (exception is IHasCrashTrackingProperties properties)
		{
			CrashHelper.TrackError(exception, HasUserSession.UserSession, properties.GetCrashTrackingProperties());
			return;
		}

		CrashHelper.TrackError(exception);
	}

	private static string GetHandledLocalUpdateFailureMessage(Exception exception)
	{
		// Falls back to a shared error text when the exception carries no user message.
		if (exception is IHandledLocalUpdateFailure { UserMessage: { } userMessage })
			return userMessage;

		return AppConstants.Strings.ErrorOccurredWhileTryingToCreateAnUpdate;
	}
}
