/*
 * Steps a user through the devices of a work package plan one at a time, skipping devices that
 * have no active tasks. LoadPlanAsync fetches and caches the plan, StartIfNeededAsync makes the
 * first move only once, MoveNextAsync advances, and ShowPendingTargetAsync shows a target whose
 * display was deferred. A semaphore lets only one advance or show run at a time, while a lock
 * guards the shared plan, index, started flag and pending target. Reset increments a lifecycle
 * version, so a load or advance begun before it returns null or Stale instead of writing old
 * results.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.ViewModels
{
	internal sealed class WorkPackageSweepSession(IDataActionExecutor dataActionExecutor)
	{
		private readonly IDataActionExecutor dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
		/// <summary>
		/// Lets only one advance or show run at a time, so two quick calls cannot both move the
		/// index. Unlike stateSync, it is held across the awaited data calls and the show callback.
		/// </summary>
		private readonly SemaphoreSlim advanceSemaphore = new(1, 1);
		/// <summary>
		/// Guards plan, pendingTarget, targetIndex, started and lifecycleVersion, and is never held
		/// across an await.
		/// </summary>
		private readonly Lock stateSync = new();

		private WorkPackageSweepPlan? plan;
		private WorkPackageSweepPendingTarget? pendingTarget;
		/// <summary>
		/// -1 means no target has been chosen yet, so the first search starts at index 0, because
		/// (-1 + 1) % total = 0.
		/// </summary>
		private int targetIndex = -1;
		private bool started;
		/// <summary>
		/// Incremented by Reset. Async work captures it before awaiting and discards its result if
		/// the value has changed.
		/// </summary>
		private int lifecycleVersion;

		public IReadOnlyList<WorkPackageSweepTarget> Targets
		{
			get
			{
				lock (stateSync)
				{
					return plan?.Targets ?? [];
				}
			}
		}

		public bool HasTargets
		{
			get
			{
				lock (stateSync)
				{
					// A null plan gives a null comparison, which is treated as false.
					return plan?.Targets.Count > 0;
				}
			}
		}

		public void Reset()
		{
			lock (stateSync)
			{
				lifecycleVersion++;
				plan = null;
				pendingTarget = null;
				targetIndex = -1;
				started = false;
			}
		}

		public async Task<WorkPackageSweepPlan?> LoadPlanAsync(long workPackageId, long drawingId, CancellationToken ct)
		{
			int expectedLifecycleVersion;
			lock (stateSync)
			{
				// A cached plan is returned without a data call, and the ids passed in are not
				// compared with it.
				if (plan is not null)
				{
					return plan;
				}

				expectedLifecycleVersion = lifecycleVersion;
			}

			var loadedPlan = await dataActionExecutor.Run(new GetWorkPackageSweepPlanAction
			{
				WorkPackageId = workPackageId,
				DrawingId = drawingId,
			}, ct);

			lock (stateSync)
			{
				// If Reset ran during the load or the token was cancelled, the loaded plan is
				// dropped and null is returned, so a reset session is not filled again.
				if (ct.IsCancellationRequested || expectedLifecycleVersion != lifecycleVersion)
				{
					return null;
				}

				plan = loadedPlan;
				targetIndex = -1;
				return plan;
			}
		}

		public async Task<WorkPackageSweepAdvanceResult> StartIfNeededAsync(
			bool showListFirst,
			Func<bool> shouldDeferTargetPresentation,
			Func<WorkPackageSweepTarget, bool, CancellationToken, Task> showTargetAsync,
			CancellationToken ct)
		{
			ArgumentNullException.ThrowIfNull(shouldDeferTargetPresentation);
			ArgumentNullException.ThrowIfNull(showTargetAsync);

			await advanceSemaphore.WaitAsync(ct);
			try
			{
				int expectedLifecycleVersion;
				lock (stateSync)
				{
					if (plan is null)
					{
						return WorkPackageSweepAdvanceResult.NoPlan;
					}

					if (started)
					{
						return WorkPackageSweepAdvanceResult.AlreadyStarted;
					}

					// Set inside the lock before any await, so every later call returns
					// AlreadyStarted even if this first move finds no target or goes stale.
					started = true;
					expectedLifecycleVersion = lifecycleVersion;
				}

				var result = await MoveNextAsync(showListFirst, shouldDeferTargetPresentation, expectedLifecycleVersion, ct);
				await ShowTargetIfReadyAsync(result, showTargetAsync, ct);
				return result;
			}
			finally
			{
				advanceSemaphore.Release();
			}
		}

		public async Task<WorkPackageSweepAdvanceResult> MoveNextAsync(
			Func<WorkPackageSweepTarget, bool, CancellationToken, Task> showTargetAsync,
			CancellationToken ct)
		{
			ArgumentNullException.ThrowIfNull(showTargetAsync);

			await advanceSemaphore.WaitAsync(ct);
			try
			{
				// No required version is passed, so staleness is checked only after the target
				// search.
				var result = await MoveNextAsync(showListFirst: false, shouldDeferTargetPresentation: null, requiredLifecycleVersion: null, ct);
				await ShowTargetIfReadyAsync(result, showTargetAsync, ct);
				return result;
			}
			finally
			{
				advanceSemaphore.Release();
			}
		}

		public async Task ShowPendingTargetAsync(Func<WorkPackageSweepTarget, bool, CancellationToken, Task> showTargetAsync, CancellationToken ct)
		{
			ArgumentNullException.ThrowIfNull(showTargetAsync);

			await advanceSemaphore.WaitAsync(ct);
			try
			{
				WorkPackageSweepPendingTarget pendingTarget;
				lock (stateSync)
				{
					var candidate = this.pendingTarget;
					// A target deferred before a Reset carries an older version, so it is cleared
					// rather than shown.
					if (candidate is null || candidate.LifecycleVersion != lifecycleVersion)
					{
						this.pendingTarget = null;
						return;
					}

					pendingTarget = candidate;
					this.pendingTarget = null;
				}

				await showTargetAsync(pendingTarget.Target, pendingTarget.ShowListFirst, ct);
			}
			finally
			{
				advanceSemaphore.Release();
			}
		}

		private async Task<WorkPackageSweepAdvanceResult> MoveNextAsync(
			bool showListFirst,
			Func<bool>? shouldDeferTargetPresentation,
			int? requiredLifecycleVersion,
			CancellationToken ct)
		{
			WorkPackageSweepPlan currentPlan;
			int currentTargetIndex;
			int expectedLifecycleVersion;
			lock (stateSync)
			{
				if (plan is null)
				{
					return WorkPackageSweepAdvanceResult.NoPlan;
				}

				// Only StartIfNeededAsync passes a version. A Reset between its lock and this one
				// yields Stale.
				if (requiredLifecycleVersion is not null && requiredLifecycleVersion.Value != lifecycleVersion)
				{
					return WorkPackageSweepAdvanceResult.Stale;
				}

				currentPlan = plan;
				currentTargetIndex = targetIndex;
				expectedLifecycleVersion = lifecycleVersion;
			}

			if (currentPlan.Targets.Count == 0)
			{
				return WorkPackageSweepAdvanceResult.NoRemainingTargets;
			}

			// Runs outside the lock because it awaits one data call per target checked.
			var nextTargetIndex = await FindNextTargetIndexAsync(currentPlan.WorkPackageId, currentPlan.Targets, currentTargetIndex, ct);
			lock (stateSync)
			{
				// Discards the search result if the session was reset, the plan replaced or the
				// token cancelled while the search ran.
				if (ct.IsCancellationRequested || expectedLifecycleVersion != lifecycleVersion || !ReferenceEquals(plan, currentPlan))
				{
					return WorkPackageSweepAdvanceResult.Stale;
				}

				if (nextTargetIndex < 0)
				{
					return WorkPackageSweepAdvanceResult.NoRemainingTargets;
				}

				var target = currentPlan.Targets[nextTargetIndex];
				targetIndex = nextTargetIndex;
				// The index moves whether or not presentation is deferred, so the next move does
				// not offer the deferred target again. The deferral callback runs while the lock
				// is held.
				if (shouldDeferTargetPresentation?.Invoke() == true)
				{
					pendingTarget = new WorkPackageSweepPendingTarget(target, showListFirst, expectedLifecycleVersion);
					return WorkPackageSweepAdvanceResult.Deferred(target, showListFirst);
				}

				return WorkPackageSweepAdvanceResult.TargetReady(target, showListFirst);
			}
		}

		private async Task<int> FindNextTargetIndexAsync(
			long workPackageId,
			IReadOnlyList<WorkPackageSweepTarget> targets,
			int currentTargetIndex,
			CancellationToken ct)
		{
			var total = targets.Count;
			// Wraps around from the current index. With 4 targets and current index 2, it checks
			// indexes 3, 0, 1 and then 2, so the current target is returned again only if no other
			// target has active tasks. Starting from -1, it checks 0 to 3.
			for (var step = 1; step <= total; step++)
			{
				var nextIndex = (currentTargetIndex + step) % total;
				if (await HasActiveTasksAsync(workPackageId, targets[nextIndex], ct))
				{
					return nextIndex;
				}
			}

			return -1;
		}

		private Task<bool> HasActiveTasksAsync(long workPackageId, WorkPackageSweepTarget target, CancellationToken ct)
		{
			return dataActionExecutor.Run(new HasActiveWorkPackageSweepTargetTasksAction
			{
				WorkPackageId = workPackageId,
				DeviceId = target.DeviceId,
			}, ct);
		}

		private static Task ShowTargetIfReadyAsync(
			WorkPackageSweepAdvanceResult result,
			Func<WorkPackageSweepTarget, bool, CancellationToken, Task> showTargetAsync,
			CancellationToken ct)
		{
			// Only TargetReady is shown here. Deferred targets wait for ShowPendingTargetAsync,
			// and other outcomes show nothing.
			return result.Outcome == WorkPackageSweepAdvanceOutcome.TargetReady
				? showTargetAsync(result.Target!, result.ShowListFirst, ct)
				: Task.CompletedTask;
		}
	}

	/// <summary>
	/// Target is set only by Deferred and TargetReady; the other outcomes carry null and false.
	/// </summary>
	internal readonly record struct WorkPackageSweepAdvanceResult(
		WorkPackageSweepAdvanceOutcome Outcome,
		WorkPackageSweepTarget? Target,
		bool ShowListFirst)
	{
		public static WorkPackageSweepAdvanceResult NoPlan { get; } = new(WorkPackageSweepAdvanceOutcome.NoPlan, null, false);
		public static WorkPackageSweepAdvanceResult Stale { get; } = new(WorkPackageSweepAdvanceOutcome.Stale, null, false);
		public static WorkPackageSweepAdvanceResult NoRemainingTargets { get; } = new(WorkPackageSweepAdvanceOutcome.NoRemainingTargets, null, false);
		public static WorkPackageSweepAdvanceResult AlreadyStarted { get; } = new(WorkPackageSweepAdvanceOutcome.AlreadyStarted, null, false);

		public static WorkPackageSweepAdvanceResult Deferred(WorkPackageSweepTarget target, bool showListFirst) =>
			new(WorkPackageSweepAdvanceOutcome.Deferred, target, showListFirst);

		public static WorkPackageSweepAdvanceResult TargetReady(WorkPackageSweepTarget target, bool showListFirst) =>
			new(WorkPackageSweepAdvanceOutcome.TargetReady, target, showListFirst);
	}

	/// <summary>
	/// Keeps the lifecycle version from when it was deferred, so ShowPendingTargetAsync can drop it
	/// after a Reset.
	/// </summary>
	internal sealed record WorkPackageSweepPendingTarget(WorkPackageSweepTarget Target, bool ShowListFirst, int LifecycleVersion);
}
