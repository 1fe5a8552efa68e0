using LordaLin.Imms.Client;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Data;

/// <summary>
/// Provides extension methods for the <see cref="INetworkActionExecutor"/> interface.
/// Contains helper methods for executing actions, batching operations, and queuing downloads/processing.
/// </summary>
public static class NetworkActionExecutorExtensions
{
	/// <summary>
	/// Executes a <see cref="INetworkAction"/> asynchronously.
	/// </summary>
	/// <param name="executor">The action executor.</param>
	/// <param name="action">The network action to execute.</param>
	/// <param name="ct">A cancellation token to cancel the operation.</param>
	public static Task Run(
		this INetworkActionExecutor executor,
		INetworkAction action,
		CancellationToken ct = default)
	{
		if (executor is null) throw new ArgumentNullException(nameof(executor));
		if (action is null) throw new ArgumentNullException(nameof(action));
		return executor.Run(action.Execute, action.ActionType, ct);
	}

	/// <summary>
	/// Executes an <see cref="INetworkAction{TResult}"/> asynchronously.
	/// </summary>
	/// <typeparam name="TResult">The type of the result returned by the network action.</typeparam>
	/// <param name="executor">The action executor.</param>
	/// <param name="action">The network action to execute.</param>
	/// <param name="ct">A cancellation token to cancel the operation.</param>
	public static Task<TResult> Run<TResult>(
		this INetworkActionExecutor executor,
		INetworkAction<TResult> action,
		CancellationToken ct = default)
	{
		if (executor is null) throw new ArgumentNullException(nameof(executor));
		if (action is null) throw new ArgumentNullException(nameof(action));
		return executor.Run(action.Execute, action.ActionType, ct);
	}

	/// <summary>
	/// Executes multiple network actions in batches.
	/// </summary>
	/// <param name="executor">The action executor.</param>
	/// <param name="actions">The actions to execute.</param>
	/// <param name="batchSize">The number of actions to execute concurrently in each batch.</param>
	/// <param name="listener">An optional callback invoked after each action completes.</param>
	/// <param name="ct">A cancellation token to cancel the operation.</param>
	public static async Task Batch(
		this INetworkActionExecutor executor,
		IEnumerable<INetworkAction> actions,
		int batchSize = 3,
		Action<INetworkAction>? listener = null,
		CancellationToken ct = default)
	{
		if (executor is null) throw new ArgumentNullException(nameof(executor));
		if (actions is null) throw new ArgumentNullException(nameof(actions));
		if (batchSize < 1) throw new ArgumentOutOfRangeException(nameof(batchSize));

		// The semaphore caps how many actions run at once; it does not split the input into fixed
		// groups. With batchSize 3 and 10 actions, at most 3 run at any moment.
		using var semaphore = new SemaphoreSlim(batchSize);

		// Every item's task is created at once, and each waits for a permit. The whole sequence is
		// therefore enumerated immediately.
		await Task.WhenAll([.. actions.Select(async (item) =>
		{
			// The wait sits outside the try, so a wait cancelled by ct never releases a permit it
			// did not take.
			await semaphore.WaitAsync(ct);
			try
			{
				await executor.Run(item.Execute, item.ActionType, ct);
				listener?.Invoke(item);
			}
			catch (Exception ex)
			{
				// A failed item is only reported, so one failure does not fault the batch. The
				// listener runs only for items that succeeded.
				ExceptionHandler.OnIgnoredException(ex);
			}
			finally
			{
				semaphore.Release();
			}
		})]);
	}

	/// <summary>
	/// Executes multiple network actions in batches.
	/// </summary>
	/// <param name="executor">The action executor.</param>
	/// <param name="actions">The actions to execute.</param>
	/// <param name="batchSize">The number of actions to execute concurrently in each batch.</param>
	/// <param name="listener">An optional callback invoked after each action completes.</param>
	/// <param name="ct">A cancellation token to cancel the operation.</param>
	/// <returns>An array containing the results of the actions.</returns>
	public static async Task<TResult[]> Batch<TResult>(
		this INetworkActionExecutor executor,
		IEnumerable<INetworkAction<TResult>> actions,
		int batchSize = 3,
		Action<INetworkAction<TResult>, TResult>? listener = null,
		CancellationToken ct = default)
	{
		if (executor is null) throw new ArgumentNullException(nameof(executor));
		if (actions is null) throw new ArgumentNullException(nameof(actions));
		if (batchSize < 1) throw new ArgumentOutOfRangeException(nameof(batchSize));

		using var semaphore = new SemaphoreSlim(batchSize);

		// Unlike the non-generic Batch, failures are not caught here. Task.WhenAll then faults
		// with the item exceptions, although the other items still run to completion.
		return await Task.WhenAll([.. actions.Select(async (item) =>
		{
			// As in the non-generic Batch, a cancelled wait must not reach the finally that
			// releases.
			await semaphore.WaitAsync(ct);
			try
			{
				var result = await executor.Run(item.Execute, item.ActionType, ct);
				listener?.Invoke(item, result);
				return result;
			}
			finally
			{
				semaphore.Release();
			}
		})]);
	}

	private static async Task RunQueued(
		this IEnumerable<ICompositeNetworkAction> actions,
		INetworkActionExecutor networkExec,
		IDataActionExecutor dataExec,
		IMemoryMonitor memoryMonitor,
		CancellationToken ct = default,
		int maxDownloads = 3)
	{
		// Reduce concurrent downloads if we recently low on memory
		if (memoryMonitor.WasLowOnMemoryRecently) maxDownloads = 1;

		// The event starts set, meaning memory is not low; download loops block on it only while a
		// low-memory episode is being handled.
		using var lowMemEvent = new ManualResetEventSlim(true);
		using var semaphore = new SemaphoreSlim(maxDownloads);
		// Permits already taken by earlier low-memory events are kept, so later events only take the rest.
		int permitsTaken = 0;

		// On low memory, new downloads are paused while this takes all but one of the permits.
		// That shrinks concurrency to a single download; with maxDownloads 3 it takes 2. When
		// maxDownloads is 1 the loop takes nothing.
		using var _ = memoryMonitor.OnLowMemory((_, @event) =>
		{
			try
			{
				lowMemEvent.Reset();
				try
				{
					for (; permitsTaken < maxDownloads - 1; permitsTaken++)
						semaphore.Wait(ct);
				}
				finally
				{
					lowMemEvent.Set();
				}
			}
			catch (Exception ex)
			{
				// Cancellation while waiting for permits is expected during shutdown, so it is not
				// reported.
				if (!ct.IsCancellationRequested && ex is not OperationCanceledException)
					ExceptionHandler.OnIgnoredException(ex);
			}
		});

		await RunQueuedInternal(actions, networkExec, dataExec, lowMemEvent, semaphore, ct);
	}

	/// <summary>
	/// Executes multiple network actions where downloads happen in parallel but data processing is sequential.
	/// Uses a queue-based approach to optimize performance while preventing data inconsistencies.
	/// </summary>
	/// <param name="actions">The actions to execute.</param>
	/// <param name="networkExec">The network action executor for API calls.</param>
	/// <param name="dataExec">The data action executor for data operations.</param>
	/// <param name="lowMemEvent">Event for signaling low memory conditions.</param>
	/// <param name="semaphore">Semaphore to limit concurrent operations.</param>
	/// <param name="ct">A cancellation token to cancel the operation.</param>
	private static async Task RunQueuedInternal(
		IEnumerable<ICompositeNetworkAction> actions,
		INetworkActionExecutor networkExec,
		IDataActionExecutor dataExec,
		ManualResetEventSlim lowMemEvent,
		SemaphoreSlim semaphore,
		CancellationToken ct = default)
	{
		// The input is enumerated once into a queue, and both the download loop and the processing
		// loop work from it in the same order.
		var actionQueue = new Queue<ICompositeNetworkAction>(actions);
		var runningDownloads = new ConcurrentDictionary<INetworkAction, Task>();
		var taskCompletion = new ConcurrentDictionary<INetworkAction, TaskCompletionSource<bool>>();

		// Create TaskCompletionSources for all two-step actions
		var twoStepActions = actionQueue
			.Where(ca => ca.NetworkAction is ITwoStepNetworkAction)
			.ToArray();

		// Completion sources exist for every two-step action before any download starts, so the
		// processing loop can always find and await an entry, even for downloads not yet begun.
		foreach (var action in twoStepActions)
		{
			// Continuations run asynchronously so that processing never runs inline on the
			// download thread that sets the result.
			var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			taskCompletion.TryAdd(action.NetworkAction, tcs);
			runningDownloads.TryAdd(action.NetworkAction, tcs.Task);
		}

		// Linked so that the finally can stop pending downloads when processing ends or fails,
		// without cancelling the caller's token.
		using var downloadCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
		var downloadCt = downloadCts.Token;
		// Start background task that will download all data and set completion results
		_ = Task.Run(async () =>
		{
			// Downloads start in queue order, which matches the order in which processing consumes
			// them.
			foreach (var action in twoStepActions)
			{
				try
				{
					if (downloadCt.IsCancellationRequested)
					{
						taskCompletion[action.NetworkAction].SetCanceled(downloadCt);
						continue;
					}

					// Wait until not low on memory
					lowMemEvent.Wait(downloadCt);
					// A permit is taken per download but released by the processing loop only
					// after its data is processed. This bounds how much downloaded, unprocessed
					// data is held at once.
					await semaphore.WaitAsync(downloadCt);

					// The download runs unawaited, so several downloads proceed while this loop
					// moves on to take the next permit.
					_ = RunDownload(action, networkExec, lowMemEvent, semaphore, taskCompletion, downloadCt).RunAndForget();
				}
				catch (Exception ex)
				{
					// Failing the completion source makes the processing loop's await rethrow,
					// instead of waiting forever.
					taskCompletion[action.NetworkAction].TrySetException(ex);
				}
			}
		}, downloadCt).RunAndForget();

		try
		{
			while (actionQueue.Count > 0)
			{
				var (networkAction, processData, after) = actionQueue.Dequeue();

				ct.ThrowIfCancellationRequested();

				if (networkAction is ITwoStepNetworkAction twoStepAction)
				{
					try
					{
						// Wait for data to be available (non-blocking async wait)
						var runningTask = runningDownloads[twoStepAction];
						// Rethrows the download's failure or cancellation, which ends the loop.
						await runningTask;

						// Process the data action
						await dataExec.Run(twoStepAction.ProcessData, ct);

						// Apply callback
						await after();
					}
					finally
					{
						// Disposal and release happen even when the download or processing failed,
						// so the permit taken for this download is always returned.
						twoStepAction.Dispose();
						semaphore.Release();
					}
				}
				else
				{
					// Regular network action - process removes after execution
					await processData();
					await networkExec.Run(networkAction.Execute, networkAction.ActionType, ct);
					await after();
				}

				networkAction.Dispose();
			}
		}
		finally
		{
			// Stops any downloads still pending once processing finishes or throws.
			downloadCts.Cancel();
		}
	}

	/// <summary>
	/// Processes a single download action: waits for memory availability, executes the download,
	/// and sets the completion result. Handles cancellation and exceptions appropriately.
	/// </summary>
	/// <param name="action">The composite network action containing the download operation.</param>
	/// <param name="networkExec">The network action executor for API calls.</param>
	/// <param name="lowMemEvent">Event for signaling low memory conditions.</param>
	/// <param name="semaphore">Semaphore to limit concurrent operations.</param>
	/// <param name="taskCompletion">Collection of task completion sources for coordination.</param>
	/// <param name="ct">Cancellation token to stop execution if needed.</param>
	private static async Task RunDownload(
		ICompositeNetworkAction action,
		INetworkActionExecutor networkExec,
		ManualResetEventSlim lowMemEvent,
		SemaphoreSlim semaphore,
		ConcurrentDictionary<INetworkAction, TaskCompletionSource<bool>> taskCompletion,
		CancellationToken ct)
	{
		try
		{
			// Run before (e.g. emitting events)
			if (!lowMemEvent.IsSet)
			{
				// While memory is low, this download gives up its permit during the wait and takes
				// it back afterwards, so the low-memory handler can collect permits.
				semaphore.Release();
				lowMemEvent.Wait(ct);
				await semaphore.WaitAsync(ct);
			}
			await action.RunBefore();

			// Download the data
			var twoStepAction = action.NetworkAction as ITwoStepNetworkAction
				?? throw new InvalidOperationException("twoStepAction");

			// Only the fetch runs here; ProcessData runs later in the sequential processing loop.
			await networkExec.Run(twoStepAction.FetchData, action.ActionType, ct);

			// Signal successful completion
			taskCompletion[action.NetworkAction].SetResult(true);
		}
		catch (Exception ex)
		{
			// Signal failure
			if (ct.IsCancellationRequested)
			{
				// A cancelled download surfaces as cancellation rather than as a fault at the
				// processing loop's await.
				taskCompletion[action.NetworkAction].SetCanceled(ct);
			}
			else
			{
				taskCompletion[action.NetworkAction].SetException(ex);
			}
		}
	}

	/// <summary>
	/// Executes a single network action with memory-aware queuing.
	/// Downloads data first, then processes it, with concurrency limits based on available memory.
	/// </summary>
	/// <param name="action">The composite network action to execute.</param>
	/// <param name="networkExec">The network action executor for API calls.</param>
	/// <param name="dataExec">The data action executor for data operations.</param>
	/// <param name="memoryMonitor">Memory monitor for adaptive concurrency control.</param>
	/// <param name="ct">Cancellation token to stop execution if needed.</param>
	/// <param name="maxDownloads">Maximum number of concurrent downloads.</param>
	public static async Task Run(
		this ICompositeNetworkAction action,
		INetworkActionExecutor networkExec,
		IDataActionExecutor dataExec,
		IMemoryMonitor memoryMonitor,
		CancellationToken ct = default,
		int maxDownloads = 3) =>
	await new[] { action }.RunQueued(networkExec, dataExec, memoryMonitor, ct, maxDownloads);

	/// <summary>
	/// Executes multiple network actions using an optimized queued approach with memory management.
	/// Downloads run in parallel across a configurable number of workers, while data processing
	/// is sequenced to prevent internal data inconsistencies.
	/// Each action is wrapped in a <see cref="CompositeNetworkAction"/> before being queued.
	/// </summary>
	/// <param name="action">The network actions to execute.</param>
	/// <param name="networkExec">The network action executor for API calls.</param>
	/// <param name="dataExec">The data action executor for data operations.</param>
	/// <param name="memoryMonitor">Memory monitor for adaptive concurrency control.</param>
	/// <param name="ct">Cancellation token to stop execution if needed.</param>
	/// <param name="maxDownloads">Maximum number of concurrent downloads.</param>
	public static async Task RunQueued(
		this IEnumerable<INetworkAction> action,
		INetworkActionExecutor networkExec,
		IDataActionExecutor dataExec,
		IMemoryMonitor memoryMonitor,
		CancellationToken ct = default,
		int maxDownloads = 3) =>
	await action.Select(it => new CompositeNetworkAction(it)).RunQueued(networkExec, dataExec, memoryMonitor, ct, maxDownloads);
}
