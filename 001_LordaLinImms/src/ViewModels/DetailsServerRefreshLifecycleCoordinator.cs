/*
 * Serialises server refreshes of a details view and discards work that a reset or disposal has
 * made stale. Each caller captures a generation number and passes it to RunAsync. Reset and
 * Dispose bump the generation, cancel every in-flight run through its per-run reset token and
 * close the registered manual progress contexts. RunAsync may show progress, then gains admission
 * through a one-slot semaphore, publishes its linked token as the current refresh, runs the
 * supplied refresh delegate and unwinds all of that in its finally block. Manual runs attach an
 * authentication handler so that a later sign-in can re-run the refresh for the same generation.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Data;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Owns the lifecycle concerns shared by details refresh and device child server hydration.
/// </summary>
internal class DetailsServerRefreshLifecycleCoordinator : IDisposable {
	private readonly INetworkActionMonitor networkActionMonitor;
	private readonly System.EventHandler<System.EventArgs> userAuthenticated;
	/// <summary>
	/// One slot, so at most one refresh runs at a time; the holder releases it at the end of
	/// RunAsync's finally block.
	/// </summary>
	private readonly System.Threading.SemaphoreSlim refreshSemaphore = new(1, 1);
	/// <summary>
	/// Guards every mutable field below; cancelling tokens and disposing progress happen after the
	/// lock is released.
	/// </summary>
	private readonly System.Threading.Lock stateLock = new();
	/// <summary>
	/// Holds one source per active RunAsync call, so Reset and Dispose can also cancel runs that
	/// are still showing progress or waiting for admission.
	/// </summary>
	private readonly HashSet<System.Threading.CancellationTokenSource> resetCancellationTokenSources = [];
	/// <summary>
	/// Manual progress contexts that are still open; whichever side removes a context from this set
	/// is the one that disposes it.
	/// </summary>
	private readonly HashSet<ProgressContext> manualProgressContexts = [];
    private System.Threading.CancellationTokenSource? refreshCancellationTokenSource;
    /// <summary>
    /// Start time of the first manual attempt. It is kept across authentication retries until the
    /// run ends normally, authentication is cancelled or a reset happens.
    /// </summary>
    private System.DateTime? manualRefreshStartedAt;
    /// <summary>
    /// Bumped by Reset and Dispose; an operation whose captured value differs is stale and must not
    /// change shared state.
    /// </summary>
    private int generation;
    private int? semaphoreOwnerGeneration;
    /// <summary>
    /// Gate bookkeeping: the generation of a SkipIfBusy caller that is already queued, and the
    /// generation and count of queued Wait callers; a Wait caller wins over a SkipIfBusy caller of
    /// the same generation.
    /// </summary>
    private int? pendingSkipGeneration;
    private int? pendingWaitGeneration;
    private int pendingWaitCount;
    private int? retryHandlerGeneration;
    private bool automaticRefreshChecked;
    private bool retryHandlerAttached;
    private bool disposed;

	public DetailsServerRefreshLifecycleCoordinator(INetworkActionMonitor networkActionMonitor, System.Action<int> retryAfterAuthentication) {
		this.networkActionMonitor = networkActionMonitor ?? throw new System.ArgumentNullException(nameof(networkActionMonitor));
		System.ArgumentNullException.ThrowIfNull(retryAfterAuthentication);

		// Stored once so the same delegate instance can later be removed from the monitor.
		userAuthenticated = (_, _) => RetryAfterAuthentication(retryAfterAuthentication);
	}

	public bool AutomaticRefreshChecked {
		get {
			using var scope = stateLock.EnterScope();
			return automaticRefreshChecked;
		}
	}

	public bool IsRefreshing {
		get {
			using var scope = stateLock.EnterScope();
			return refreshCancellationTokenSource is not null;
		}
	}

	/// <summary>
	/// Ignored when the generation has moved on, so a result from before a reset cannot mark the
	/// new state as checked.
	/// </summary>
	public void MarkAutomaticRefreshChecked(int operationGeneration) {
		using var scope = stateLock.EnterScope();
		if(!disposed && generation == operationGeneration)
			automaticRefreshChecked = true;
	}

	public int CaptureGeneration() {
		using var scope = stateLock.EnterScope();
		return generation;
	}

	/// <summary>
	/// Swaps all state out under the lock, then cancels tokens and closes progress after releasing
	/// it, because cancelling runs registered callbacks synchronously. The semaphore is left alone;
	/// its holder releases it when its run unwinds.
	/// </summary>
	public virtual void Reset() {
		CancellationTokenSource? current;
		List<CancellationTokenSource> pending;
		List<ProgressContext> manualProgress;
		using(var scope = stateLock.EnterScope()) {
			generation++;
			automaticRefreshChecked = false;
			manualRefreshStartedAt = null;
			pendingSkipGeneration = null;
			pendingWaitGeneration = null;
			pendingWaitCount = 0;
			current = TakeCurrentRefreshLocked();
			pending = [.. resetCancellationTokenSources];
			manualProgress = [.. manualProgressContexts];
			// Clearing the set hands disposal of these contexts to Reset, so RunAsync's finally
			// block will not dispose them again.
			manualProgressContexts.Clear();
			RemoveRetryHandlerLocked();
		}

		Cancel(current);
		Cancel(pending);
		CloseProgress(manualProgress);
	}

	/// <summary>
	/// Detaches the retry so a later sign-in does nothing, and lets the next manual run record a
	/// fresh start time.
	/// </summary>
	public void OnReAuthenticationCanceled() {
		using var scope = stateLock.EnterScope();
		manualRefreshStartedAt = null;
		RemoveRetryHandlerLocked();
	}

	/// <summary>
	/// Returns without doing any work when the generation is stale. Cancellation by the caller, by
	/// disposal, by a reset or by the user is logged and swallowed, as are automatic timeouts and
	/// automatic authentication failures. A manual authentication failure is rethrown with the
	/// retry handler left attached.
	/// </summary>
	public async System.Threading.Tasks.Task RunAsync(
		int operationGeneration,
		DetailsRefreshMode refreshMode,
		System.Threading.CancellationToken callerCancellationToken,
		System.Threading.CancellationToken disposeToken,
		System.TimeSpan automaticTimeout,
		DetailsRefreshGateBehavior gateBehavior,
		System.Func<System.Threading.CancellationToken, System.Threading.Tasks.Task<ProgressContext>> displayProgress,
		System.Func<ProgressContext, System.Threading.CancellationToken, System.Threading.CancellationToken, System.DateTime?, System.Threading.Tasks.Task> refresh,
		System.Func<System.Threading.Tasks.Task> updateRefreshStatus,
		ILogger logger,
		string entityName,
		long entityId) {
		System.ArgumentNullException.ThrowIfNull(displayProgress);
		System.ArgumentNullException.ThrowIfNull(refresh);
		System.ArgumentNullException.ThrowIfNull(updateRefreshStatus);
		System.ArgumentNullException.ThrowIfNull(logger);
		System.ArgumentException.ThrowIfNullOrWhiteSpace(entityName);

		System.Threading.CancellationTokenSource resetCancellationTokenSource;
		using(var scope = stateLock.EnterScope()) {
			if(disposed || generation != operationGeneration)
				return;
			// Registered before any await, so a Reset during progress display or the admission
			// wait cancels this run too.
			resetCancellationTokenSource = new System.Threading.CancellationTokenSource();
			resetCancellationTokenSources.Add(resetCancellationTokenSource);
		}

		ProgressContext? progressContext = null;
		var progressContextRegistered = false;
		var progressCancellationToken = System.Threading.CancellationToken.None;
		var acquired = false;
		var operationRegistered = false;
		CancellationTokenSource? linkedCancellationTokenSource = null;
		var removeRetryHandler = false;

		try {
			if(refreshMode == DetailsRefreshMode.Manual) {
				using var displayCancellationTokenSource = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(
					callerCancellationToken,
					disposeToken,
					resetCancellationTokenSource.Token);
				progressContext = await displayProgress(displayCancellationTokenSource.Token);
				// The view model's token lets the user cancel. When it cannot be cancelled, the
				// linked sources below are built from the other three tokens only.
				progressCancellationToken = progressContext.ViewModel.GetCancellationToken();
				using(var scope = stateLock.EnterScope()) {
					if(!disposed && generation == operationGeneration) {
						manualProgressContexts.Add(progressContext);
						progressContextRegistered = true;
					}
				}
				// A reset during display left this context unregistered; the finally block
				// disposes it because it was never added to the set.
				if(!progressContextRegistered)
					return;
			}

			using var waitCancellationTokenSource = progressCancellationToken.CanBeCanceled
				? System.Threading.CancellationTokenSource.CreateLinkedTokenSource(callerCancellationToken, disposeToken, progressCancellationToken, resetCancellationTokenSource.Token)
				: System.Threading.CancellationTokenSource.CreateLinkedTokenSource(callerCancellationToken, disposeToken, resetCancellationTokenSource.Token);
			// False means the run is stale or was skipped because the gate is busy; the finally
			// block then only cleans up.
			acquired = await AcquireRefreshAdmissionAsync(gateBehavior, operationGeneration, waitCancellationTokenSource.Token);
			if(!acquired)
				return;

			// A separate source from the wait source because this one is published as the current
			// refresh and may be given a timeout.
			linkedCancellationTokenSource = progressCancellationToken.CanBeCanceled
				? System.Threading.CancellationTokenSource.CreateLinkedTokenSource(callerCancellationToken, disposeToken, progressCancellationToken, resetCancellationTokenSource.Token)
				: System.Threading.CancellationTokenSource.CreateLinkedTokenSource(callerCancellationToken, disposeToken, resetCancellationTokenSource.Token);
			DateTime? retryPopupStartedAt;
			using(var scope = stateLock.EnterScope()) {
				// Checked again because the generation may have changed while this run waited for
				// admission.
				if(disposed || generation != operationGeneration)
					return;
				// Example: a manual attempt starts at time T and fails authentication; the user
				// signs in and the retry runs two minutes later but still receives T, because the
				// field is not cleared after an authentication failure.
				retryPopupStartedAt = refreshMode == DetailsRefreshMode.Manual
					? manualRefreshStartedAt ??= System.DateTime.Now
					: System.DateTime.Now;
				if(refreshMode == DetailsRefreshMode.Manual) {
					AddRetryHandlerLocked(operationGeneration);
					removeRetryHandler = true;
				}
				// Makes IsRefreshing true and lets Reset and Dispose cancel the refresh itself.
				refreshCancellationTokenSource = linkedCancellationTokenSource;
				operationRegistered = true;
			}
			if(refreshMode == DetailsRefreshMode.Automatic)
				linkedCancellationTokenSource.CancelAfter(automaticTimeout);

			await refresh(progressContext, progressCancellationToken, linkedCancellationTokenSource.Token, retryPopupStartedAt);
		}
		catch(UnauthorizedOperationCanceledException) when(refreshMode == DetailsRefreshMode.Manual) {
			// Leaves the handler attached and the start time set, so a successful sign-in can
			// re-run this refresh.
			removeRetryHandler = false;
			throw;
		}
		catch(UnauthorizedOperationCanceledException) {
			logger.LogDebug("{EntityName} details refresh requires authentication for entity id {EntityId}", entityName, entityId);
		}
		catch(System.OperationCanceledException) when(refreshMode == DetailsRefreshMode.Manual && progressCancellationToken.IsCancellationRequested && !callerCancellationToken.IsCancellationRequested && !disposeToken.IsCancellationRequested) {
			logger.LogDebug("{EntityName} details refresh cancelled by user for entity id {EntityId}", entityName, entityId);
		}
		catch(System.OperationCanceledException) when(callerCancellationToken.IsCancellationRequested || disposeToken.IsCancellationRequested) {
			logger.LogDebug("{EntityName} details refresh cancelled for entity id {EntityId}", entityName, entityId);
		}
		catch(System.OperationCanceledException) when(resetCancellationTokenSource.IsCancellationRequested) {
			logger.LogDebug("{EntityName} details refresh superseded for entity id {EntityId}", entityName, entityId);
		}
		catch(System.OperationCanceledException) when(!IsCurrentRefresh(linkedCancellationTokenSource!)) {
			logger.LogDebug("{EntityName} details refresh superseded for entity id {EntityId}", entityName, entityId);
		}
		catch(System.OperationCanceledException ex) when(refreshMode == DetailsRefreshMode.Automatic) {
			logger.LogWarning(ex, "{EntityName} details refresh timed out for entity id {EntityId}", entityName, entityId);
		}
		finally {
			using(var scope = stateLock.EnterScope()) {
				// Clears the slot only if Reset or Dispose has not already taken it.
				if(ReferenceEquals(refreshCancellationTokenSource, linkedCancellationTokenSource))
					refreshCancellationTokenSource = null;
			}
			linkedCancellationTokenSource?.Dispose();

			try {
				// Skipped for stale runs, so a superseded refresh does not report status over the
				// new state.
				if(operationRegistered && IsCurrentGeneration(operationGeneration))
					await updateRefreshStatus();
			}
			finally {
				try {
				if(removeRetryHandler)
					using(var scope = stateLock.EnterScope()) {
					RemoveRetryHandlerLocked();
						manualRefreshStartedAt = null;
					}

				var disposeProgress = false;
				if(progressContext is not null)
					using(var scope = stateLock.EnterScope())
						disposeProgress = !progressContextRegistered || manualProgressContexts.Remove(progressContext);
				if(disposeProgress)
					await progressContext!.DisposeAsync();
				}
				finally {
					// Released last, so the next queued refresh starts only after this run has
					// updated the status and closed its progress.
					if(acquired)
						ReleaseRefreshAdmission();
					using(var scope = stateLock.EnterScope())
						resetCancellationTokenSources.Remove(resetCancellationTokenSource);
					resetCancellationTokenSource.Dispose();
				}
			}
		}
	}

	public virtual void Dispose() {
		CancellationTokenSource? current;
		List<CancellationTokenSource> pending;
		List<ProgressContext> manualProgress;
		using(var scope = stateLock.EnterScope()) {
			if(disposed)
				return;
			disposed = true;
			generation++;
			manualRefreshStartedAt = null;
			pendingSkipGeneration = null;
			pendingWaitGeneration = null;
			pendingWaitCount = 0;
			current = TakeCurrentRefreshLocked();
			pending = [.. resetCancellationTokenSources];
			manualProgress = [.. manualProgressContexts];
			manualProgressContexts.Clear();
			RemoveRetryHandlerLocked();
		}

		Cancel(current);
		Cancel(pending);
		CloseProgress(manualProgress);
	}

    private bool IsCurrentRefresh(System.Threading.CancellationTokenSource cancellationTokenSource) {
        using var scope = stateLock.EnterScope();
        return ReferenceEquals(refreshCancellationTokenSource, cancellationTokenSource);
    }

    private bool IsCurrentGeneration(int operationGeneration) {
		using var scope = stateLock.EnterScope();
		return !disposed && generation == operationGeneration;
	}

    /// <summary>
    /// Takes the semaphore at once when it is free. Otherwise a SkipIfBusy caller gives up if its
    /// generation already owns the gate or already has a Wait or SkipIfBusy caller queued; if not,
    /// it becomes the single queued skip entry. A Wait caller always queues and is counted.
    /// </summary>
    private async System.Threading.Tasks.Task<bool> AcquireRefreshAdmissionAsync(DetailsRefreshGateBehavior gateBehavior, int operationGeneration, System.Threading.CancellationToken ct) {
        bool skipIfBusy;
        var waitRegistered = false;
        using(var scope = stateLock.EnterScope()) {
            if(disposed || generation != operationGeneration)
                return false;
            if(refreshSemaphore.Wait(0)) {
                semaphoreOwnerGeneration = operationGeneration;
                return true;
            }
            if(gateBehavior == DetailsRefreshGateBehavior.SkipIfBusy) {
                if(semaphoreOwnerGeneration == operationGeneration || pendingWaitGeneration == operationGeneration)
                    return false;
                if(pendingSkipGeneration == operationGeneration)
                    return false;
                pendingSkipGeneration = operationGeneration;
                skipIfBusy = true;
            }
            else {
                pendingWaitGeneration = operationGeneration;
                pendingWaitCount++;
                waitRegistered = true;
                skipIfBusy = false;
            }
        }

        if(gateBehavior is DetailsRefreshGateBehavior.Wait || skipIfBusy) {
            try {
                await refreshSemaphore.WaitAsync(ct);
            }
            catch {
                using(var scope = stateLock.EnterScope()) {
                    if(pendingSkipGeneration == operationGeneration)
                        pendingSkipGeneration = null;
                    if(waitRegistered)
                        RemovePendingWaitLocked(operationGeneration);
                }
                throw;
            }
            using(var scope = stateLock.EnterScope()) {
                if(pendingSkipGeneration == operationGeneration)
                    pendingSkipGeneration = null;
                if(waitRegistered)
                    RemovePendingWaitLocked(operationGeneration);
                // Example: a SkipIfBusy caller of generation 5 queues, then a Wait caller of
                // generation 5 queues; if the skip caller gets the semaphore first, it hands it
                // back so the Wait caller runs instead.
                if(gateBehavior == DetailsRefreshGateBehavior.SkipIfBusy && pendingWaitGeneration == operationGeneration) {
                    refreshSemaphore.Release();
                    return false;
                }
                if(!disposed && generation == operationGeneration) {
                    semaphoreOwnerGeneration = operationGeneration;
                    return true;
                }
                // Stale after the wait, so the slot is released at once for the next waiter.
                refreshSemaphore.Release();
                return false;
            }
        }
        return false;
    }

    private void ReleaseRefreshAdmission() {
        using var scope = stateLock.EnterScope();
        semaphoreOwnerGeneration = null;
        refreshSemaphore.Release();
    }

    private void RemovePendingWaitLocked(int operationGeneration) {
        // Only the most recent waiting generation is tracked; a waiter from an older generation
        // leaves the count alone.
        if(pendingWaitGeneration != operationGeneration)
            return;
        pendingWaitCount--;
        if(pendingWaitCount == 0)
            pendingWaitGeneration = null;
    }

    private System.Threading.CancellationTokenSource? TakeCurrentRefreshLocked() {
        var result = refreshCancellationTokenSource;
        refreshCancellationTokenSource = null;
        return result;
    }

    private static void Cancel(System.Threading.CancellationTokenSource? cancellationTokenSource) {
        // A run may dispose its source between the snapshot and this call, so an already disposed
        // source is ignored.
        try { cancellationTokenSource?.Cancel(); } catch(ObjectDisposedException) { }
    }

    private static void Cancel(IEnumerable<CancellationTokenSource> cancellationTokenSources) {
        foreach(var cancellationTokenSource in cancellationTokenSources)
            Cancel(cancellationTokenSource);
    }

    private static void CloseProgress(IEnumerable<ProgressContext> progressContexts) {
        // Closes the contexts that Reset or Dispose took over from their runs.
        foreach(var progressContext in progressContexts)
            progressContext.Dispose();
    }

    private void AddRetryHandlerLocked(int operationGeneration) {
        // Attached at most once; the generation that first attached it is recorded, and later
        // manual runs reuse the same attachment.
        if(retryHandlerAttached)
            return;
        networkActionMonitor.AddEventHandler(userAuthenticated);
        retryHandlerAttached = true;
        retryHandlerGeneration = operationGeneration;
    }

    private void RemoveRetryHandlerLocked() {
        if(!retryHandlerAttached)
            return;
        networkActionMonitor.RemoveEventHandler(userAuthenticated);
        retryHandlerAttached = false;
        retryHandlerGeneration = null;
    }

    /// <summary>
    /// Called from the monitor's event. It retries only when the handler belongs to the current
    /// generation, then calls back outside the lock with that generation, so the callback can start
    /// a RunAsync that passes its stale check.
    /// </summary>
    private void RetryAfterAuthentication(System.Action<int> retryAfterAuthentication) {
        int currentGeneration;
        using(var scope = stateLock.EnterScope()) {
            if(disposed || retryHandlerGeneration != generation)
                return;
            currentGeneration = generation;
        }
        retryAfterAuthentication(currentGeneration);
    }
}
