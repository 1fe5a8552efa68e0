/*
 * Keeps, for each system id, a set of case ids to exclude from synchronization. Add merges new ids
 * into the stored set and GetCaseExclusionIds returns them, capped at 300. Every entry is dropped
 * once a DataSynchronizedEvent arrives through the event bus. One semaphore serializes these
 * operations, and each wait is linked to a token that Dispose cancels, so pending callers stop on
 * disposal. The methods dereference disposeCts, so they must be called before Dispose.
 */
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

public sealed class CaseSynchronizationExclusionManager : ICaseSynchronizationExclusionManager,
														  IDisposable
{
	private readonly IEventBus eventBus;
	private readonly ILogger logger = Logging.GetLogger<CaseSynchronizationExclusionManager>();
	/// <summary>
	/// Each value is the very set object the caller passed to the latest Add for that system.
	/// </summary>
	private readonly ConcurrentDictionary<long, ISet<long>> currentCaseExclusionIds = new();
	private readonly SemaphoreSlim exclusionSemaphore = new(1, 1);
	/// <summary>
	/// Becomes null after Dispose.
	/// </summary>
	private CancellationTokenSource? disposeCts = new();

	private const int MaximumCaseExclusionIdCount = 300;

	public CaseSynchronizationExclusionManager(IEventBus eventBus)
	{
		this.eventBus = eventBus ??
			throw new ArgumentNullException(nameof(eventBus));

		// Subscribing lets OnDataSynchronized receive events until Dispose unsubscribes.
		eventBus.Subscribe(this);
	}

	public void Dispose()
	{
		eventBus.Unsubscribe(this);

		if (disposeCts is not null)
		{
			disposeCts.Cancel();

			disposeCts.Dispose();
			disposeCts = null;
		}

		exclusionSemaphore.Dispose();
	}

	public async Task Add(long systemId,
						  ISet<long> caseExclusionIds,
						  CancellationToken ct = default)
	{
		if (systemId == 0)
		{
			throw new ArgumentException(nameof(systemId));
		}

		if (caseExclusionIds is null)
		{
			throw new ArgumentNullException(nameof(caseExclusionIds));
		}

		// An empty set returns before locking, so any existing entry for the system stays as it
		// was.
		if (!caseExclusionIds.Any())
		{
			return;
		}

		using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct,
																		disposeCts!.Token);

		await exclusionSemaphore.WaitAsync(cts.Token);

		try
		{
			if (currentCaseExclusionIds.TryGetValue(systemId, out var currentIds) &&
				currentIds.Any())
			{
				// Stored {1,2} plus a passed {2,3} mutates the caller's set to {1,2,3}, which then
				// replaces the stored one.
				caseExclusionIds.UnionWith(currentIds);
			}

			currentCaseExclusionIds[systemId] = caseExclusionIds;

			logger.LogDebug("Adding: {Count} case exclusion ids, for system: {SystemId}",
							caseExclusionIds.Count,
							systemId);
		}
		finally
		{
			exclusionSemaphore.Release();
		}
	}

	public async Task<ISet<long>?> GetCaseExclusionIds(long systemId, CancellationToken ct = default)
	{
		if (systemId == 0)
		{
			throw new ArgumentException(nameof(systemId));
		}

		using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct,
																		disposeCts!.Token);

		await exclusionSemaphore.WaitAsync(cts.Token);

		try
		{
			if (currentCaseExclusionIds.TryGetValue(systemId, out var ids))
			{
				// With 350 stored ids, a new HashSet of the first 300 in enumeration order is
				// returned and the stored set keeps all 350. At or under 300, the stored set
				// itself is returned.
				if (ids.Count > MaximumCaseExclusionIdCount)
				{
					logger.LogDebug("Stored case exclusion ids greater than current maximum count: {Count}",
									MaximumCaseExclusionIdCount);

					ids = ids.Take(MaximumCaseExclusionIdCount).ToHashSet();
				}

				logger.LogDebug("Retrieving: {Count} case exclusion ids, for system: {SystemId}",
								ids.Count,
								systemId);

				return ids;
			}

			logger.LogDebug("Retrieving: 0 case exclusion ids, for system: {SystemId}",
							systemId);

			return null;
		}
		finally
		{
			exclusionSemaphore.Release();
		}
	}

	public async Task ClearCaseExclusionIds(string eventName, CancellationToken ct = default)
	{
		using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct,
																		disposeCts!.Token);

		await exclusionSemaphore.WaitAsync(cts.Token);

		try
		{
			// Clears every system's entry; eventName is only logged.
			currentCaseExclusionIds.Clear();

			logger.LogDebug("Event: {EventName}, case exclusion ids cleared",
							eventName);
		}
		finally
		{
			exclusionSemaphore.Release();
		}
	}

	[Subscribe]
	private void OnDataSynchronized(DataSynchronizedEvent @event)
	{
		// The clear runs without being awaited, so the handler returns before it finishes.
		ClearCaseExclusionIds(nameof(DataSynchronizedEvent)).RunAndForget();
	}
}
