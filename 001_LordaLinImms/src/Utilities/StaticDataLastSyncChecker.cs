/*
 * Watches how long it has been since the last data sync and shows a dialog urging the user to
 * synchronize, moving from a recommendation to a requirement as the gap grows. Check turns on
 * monitoring by subscribing to event bus and network events, then runs EvaluateAsync.
 * EvaluateAsync reads the last sync date, maps the elapsed hours to a stage, decides whether to
 * show the dialog, and schedules the next evaluation through the reminder scheduler. Returning to
 * the foreground, a finished or failed sync, and the network becoming available each start another
 * evaluation. The gate lock guards the shared reminder and lifecycle fields, while evaluationLock
 * lets only one evaluation, dialog included, run at a time.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Utilities;

public sealed class StaticDataLastSyncChecker : IStaticDataLastSyncChecker, IDisposable
{
	/// <summary>
	/// Hours since the last sync below which no reminder is shown; the None stage schedules its
	/// next check for this mark.
	/// </summary>
	const int StaticDataSynchronizationThreshold = 12;
	static readonly string ThresholdTitle = AppResources.DataSyncRecommended;
	static readonly string ThresholdMessage = AppResources.FullDataSynchronizationRecommendedMessage;
	static readonly string EscalatedTitle = AppResources.DataSyncRequired;
	static readonly string EscalatedMessage = AppResources.FullDataSynchronizationRequiredMessage;

	readonly Lock gate = new();
	readonly SemaphoreSlim evaluationLock = new(1, 1);
	readonly IViewModelNavigator navigator;
	readonly ILocalSettingManager localSettingManager;
	readonly IDataActionExecutor dataActionExecutor;
	readonly IDataSynchronizationProvider dataSynchronizationProvider;
	readonly IEventBus eventBus;
	readonly INetworkStatusMonitor networkStatusMonitor;
	readonly ISynchronizationState synchronizationState;
	readonly TimeProvider timeProvider;
	/// <summary>
	/// True only when the constructor built the scheduler itself, so Dispose disposes only a
	/// scheduler this instance created.
	/// </summary>
	readonly bool ownsReminderScheduler;
	readonly IStaticDataLastSyncScheduler reminderScheduler;

	DateTime? lastSyncDate;
	/// <summary>
	/// Together with lastReminderStage this decides whether a reminder repeats: a reminder in a
	/// different stage than the recorded one is always shown.
	/// </summary>
	DateTime? lastReminderSentAt;
	ReminderStage lastReminderStage;
	bool isForeground;
	bool monitoringActive;
	bool eventsSubscribed;

	/// <summary>
	/// Repeat intervals for the three late stages, defaulting to 1 hour, 30 minutes and 5 minutes
	/// in the constructor.
	/// </summary>
	TimeSpan reminderIntervalAfter24Hours;
	TimeSpan reminderIntervalAfter36Hours;
	TimeSpan reminderIntervalAfter48Hours;

	public StaticDataLastSyncChecker(
		IViewModelNavigator navigator,
		ILocalSettingManager localSettingManager,
		IDataActionExecutor dataActionExecutor,
		IDataSynchronizationProvider dataSynchronizationProvider,
		IEventBus eventBus,
		INetworkStatusMonitor networkStatusMonitor,
		ISynchronizationState synchronizationState,
		TimeProvider? timeProvider = null,
		IStaticDataLastSyncScheduler? reminderScheduler = null)
	{
		this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
		this.localSettingManager = localSettingManager ?? throw new ArgumentNullException(nameof(localSettingManager));
		this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
		this.dataSynchronizationProvider = dataSynchronizationProvider ?? throw new ArgumentNullException(nameof(dataSynchronizationProvider));
		this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
		this.networkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));
		this.synchronizationState = synchronizationState ?? throw new ArgumentNullException(nameof(synchronizationState));
		this.timeProvider = timeProvider ?? TimeProvider.System;
		this.ownsReminderScheduler = reminderScheduler is null;
		this.reminderScheduler = reminderScheduler ?? new StaticDataLastSyncScheduler(timeProvider ?? TimeProvider.System);
		this.isForeground = true;
		this.reminderIntervalAfter24Hours = TimeSpan.FromHours(1);
		this.reminderIntervalAfter36Hours = TimeSpan.FromMinutes(30);
		this.reminderIntervalAfter48Hours = TimeSpan.FromMinutes(5);
	}

	/// <summary>
	/// Zero or negative values throw; a new value applies from the next evaluation or scheduling
	/// onward.
	/// </summary>
	public TimeSpan ReminderIntervalAfter24Hours
	{
		get => reminderIntervalAfter24Hours;
		set
		{
			if (value <= TimeSpan.Zero)
				throw new ArgumentOutOfRangeException(nameof(value), AppResources.ReminderIntervalMustBePositive);
			reminderIntervalAfter24Hours = value;
		}
	}

	public TimeSpan ReminderIntervalAfter36Hours
	{
		get => reminderIntervalAfter36Hours;
		set
		{
			if (value <= TimeSpan.Zero)
				throw new ArgumentOutOfRangeException(nameof(value), AppResources.ReminderIntervalMustBePositive);
			reminderIntervalAfter36Hours = value;
		}
	}

	public TimeSpan ReminderIntervalAfter48Hours
	{
		get => reminderIntervalAfter48Hours;
		set
		{
			if (value <= TimeSpan.Zero)
				throw new ArgumentOutOfRangeException(nameof(value), AppResources.ReminderIntervalMustBePositive);
			reminderIntervalAfter48Hours = value;
		}
	}

	/// <summary>
	/// Only the first call turns on monitoring and subscribes; later calls just run another
	/// evaluation.
	/// </summary>
	public async Task Check(CancellationToken ct = default)
	{
		using (gate.EnterScope())
		{
			if (!monitoringActive)
			{
				monitoringActive = true;
				SubscribeToEvents();
			}
		}

		await EvaluateAsync(ct);
	}

	/// <summary>
	/// The scheduler is disposed after the gate is released, and only when this instance created
	/// it.
	/// </summary>
	public void Dispose()
	{
		using (gate.EnterScope())
		{
			monitoringActive = false;
			StopTimer();

			if (eventsSubscribed)
			{
				eventBus.Unsubscribe(this);
				networkStatusMonitor.StatusChanged -= OnNetworkStatusChanged;
				eventsSubscribed = false;
			}
		}

		if (ownsReminderScheduler && reminderScheduler is IDisposable disposableScheduler)
			disposableScheduler.Dispose();
	}

	async Task EvaluateAsync(CancellationToken ct)
	{
		// If ct is cancelled during the wait, WaitAsync throws before the try block, so Release is
		// not called for a semaphore that was never taken.
		await evaluationLock.WaitAsync(ct);
		try
		{
			ct.ThrowIfCancellationRequested();

			// While a sync runs, no timer is kept; the sync-finished and sync-failed events start
			// a fresh evaluation afterwards.
			if (IsSynchronizationActive())
			{
				using (gate.EnterScope())
					StopTimer();
				return;
			}

			var syncDate = await dataActionExecutor.Run((dc, ct2) => localSettingManager.GetLastSync(dc, ct2), ct);

			using (gate.EnterScope())
			{
				lastSyncDate = syncDate;
			}

			// With no recorded sync, no reminder is shown and no timer is set until one of the
			// subscribed events triggers another evaluation.
			if (!lastSyncDate.HasValue)
			{
				using (gate.EnterScope())
				{
					StopTimer();
				}
				return;
			}

			DateTime now = timeProvider.GetLocalNow().LocalDateTime;
			TimeSpan sinceLastSync = now - lastSyncDate.Value;
			// A last sync date later than now is treated as zero elapsed time, giving the None
			// stage.
			if (sinceLastSync < TimeSpan.Zero)
				sinceLastSync = TimeSpan.Zero;

			// Example: 30 hours since the last sync gives TwentyFourToThirtySix.
			ReminderStage stage = GetReminderStage(sinceLastSync);

			if (ShouldDisplayReminder(stage, now))
			{
				// A sync that began after the first check also suppresses the dialog.
				if (IsSynchronizationActive())
				{
					using (gate.EnterScope())
						StopTimer();
					return;
				}

				using (gate.EnterScope())
				{
					// The time was taken before the dialog, so the interval runs from when the
					// reminder was shown, not from when it was closed. Recorded before the dialog, so
					// the reset after a confirmed sync stands.
					lastReminderSentAt = now;
					lastReminderStage = stage;
				}

				// This is awaited while evaluationLock is held, so timer, network and lifecycle
				// evaluations wait until the dialog and any sync it starts have finished.
				await DoDisplayUserMessageAsync(stage, ct);
			}

			using (gate.EnterScope())
			{
				// In the background or during a sync no timer is set; entering the foreground or
				// the sync events evaluate again.
				if (!isForeground || IsSynchronizationActive())
				{
					StopTimer();
					return;
				}
				// Uses the time taken before the dialog, so waits are measured from when the
				// reminder was shown.
				ScheduleNextTimer(now, lastSyncDate!.Value);
			}
		}
		finally
		{
			evaluationLock.Release();
		}
	}

	/// <summary>
	/// Called with gate held. monitoringActive is false after Dispose, which keeps a late
	/// evaluation from arming a new timer.
	/// </summary>
	void ScheduleNextTimer(DateTime now, DateTime syncDate)
	{
		if (!monitoringActive)
		{
			StopTimer();
			return;
		}

		TimeSpan sinceLastSync = now - syncDate;
		if (sinceLastSync < TimeSpan.Zero)
			sinceLastSync = TimeSpan.Zero;
		ReminderStage stage = GetReminderStage(sinceLastSync);

		// Example: last sync 20 hours ago gives TwelveHours and a wait of 4 hours, up to the
		// 24-hour mark.
		TimeSpan? nextInterval = GetNextInterval(stage, sinceLastSync, now);
		if (!nextInterval.HasValue)
		{
			StopTimer();
			return;
		}
		if (nextInterval.Value < TimeSpan.Zero)
			nextInterval = TimeSpan.Zero;

		// ReSharper disable once MethodSupportsCancellation
		reminderScheduler.Schedule(nextInterval.Value, () => EvaluateAsync(CancellationToken.None).RunAndForget());
	}

	void StopTimer() => reminderScheduler.Stop();

	/// <summary>
	/// Boundaries are inclusive at the lower end: 12.0 hours is TwelveHours, 24.0 is
	/// TwentyFourToThirtySix, 47.9 is ThirtySixToFortyEight and 48.0 is BeyondFortyEight.
	/// </summary>
	static ReminderStage GetReminderStage(TimeSpan sinceLastSync)
	{
		double hours = sinceLastSync.TotalHours;

		if (hours < StaticDataSynchronizationThreshold)
			return ReminderStage.None;

		if (hours >= 48)
			return ReminderStage.BeyondFortyEight;

		if (hours >= 36)
			return ReminderStage.ThirtySixToFortyEight;

		if (hours >= 24)
			return ReminderStage.TwentyFourToThirtySix;

		return ReminderStage.TwelveHours;
	}

	bool ShouldDisplayReminder(ReminderStage stage, DateTime now)
	{
		if (stage == ReminderStage.None)
			return false;

		if (!IsNetworkEligible(stage))
			return false;

		DateTime? lastReminder;
		ReminderStage lastStage;
		using (gate.EnterScope())
		{
			lastReminder = lastReminderSentAt;
			lastStage = lastReminderStage;
		}

		// The first reminder, or the first one after moving to another stage, is shown at once.
		if (!lastReminder.HasValue || lastStage != stage)
			return true;

		TimeSpan elapsedSinceReminder = now - lastReminder.Value;
		TimeSpan requiredInterval = GetIntervalForStage(stage);

		// TwelveHours maps to MaxValue, so its reminder appears once on entering the stage and
		// never repeats.
		if (requiredInterval == TimeSpan.MaxValue)
			return false;

		// Example: in TwentyFourToThirtySix with the default 1-hour interval, a reminder shown 50
		// minutes ago gives false and one shown 60 minutes ago gives true.
		return elapsedSinceReminder >= requiredInterval;
	}

	/// <summary>
	/// The escalated stage is shown even offline; every earlier stage needs
	/// NetworkStatus.Available.
	/// </summary>
	bool IsNetworkEligible(ReminderStage stage)
	{
		if (stage == ReminderStage.BeyondFortyEight)
			return true;

		return networkStatusMonitor.NetworkStatus == NetworkStatus.Available;
	}

	bool IsSynchronizationActive() => synchronizationState.ActiveSynchronizationDataLoaderType.HasValue;

	async Task DoDisplayUserMessageAsync(ReminderStage stage, CancellationToken ct)
	{
		// Only the 48-hour-plus stage uses the required wording; the 12 to 48 hour stages share
		// the recommended wording.
		var title = stage == ReminderStage.BeyondFortyEight
			? EscalatedTitle
			: ThresholdTitle;
		var message = stage == ReminderStage.BeyondFortyEight
			? EscalatedMessage
			: ThresholdMessage;

		var messageParam = new MessageViewModel.Parameter
		{
			MessageTitle = title,
			MessageText = message,
			HasConfirmButton = true,
			IsConfirmButtonDestructiveStyle = false,
			ConfirmationButtonText = AppResources.Synchronize
		};

		var resultViewModel = await navigator.NavigateMessage(
			messageParam, 
			ViewPresenterOptionsProvider.GetOptions(), 
			ct: ct);

		// A dismissed dialog, a null result or a declined answer leaves the reminder state as
		// recorded, so the stage interval keeps running.
		if (resultViewModel is null || !await resultViewModel.Result)
			return;

		await DoSynchronizeDataAsync(ct);
	}

	async Task DoSynchronizeDataAsync(CancellationToken ct)
	{
		await eventBus.PostAnalyticsEvent(GetType(), AnalyticsEvents.PerformDataSynchronization);

		var synchronizationResult = await dataSynchronizationProvider.SynchronizeDataAsync(ct);
		// On failure, or when RecoveredCrashLoopJob is set, the reminder state is not reset.
		if (!synchronizationResult.Succeeded || synchronizationResult.RecoveredCrashLoopJob)
			return;

		await eventBus.Post(new DisplayExportEvent(true));

		using (gate.EnterScope())
		{
			// Clearing the record makes the next evaluation treat any stage it finds as new.
			lastReminderSentAt = null;
			lastReminderStage = ReminderStage.None;
		}
	}

	/// <summary>
	/// None and TwelveHours wait until the next stage boundary; the later stages repeat at their
	/// configured interval, shortened by time already passed since the last reminder.
	/// </summary>
	TimeSpan? GetNextInterval(ReminderStage stage, TimeSpan sinceLastSync, DateTime now)
	{
		switch (stage)
		{
			case ReminderStage.None:
				return TimeSpan.FromHours(StaticDataSynchronizationThreshold) - sinceLastSync;

			case ReminderStage.TwelveHours:
				return TimeSpan.FromHours(24) - sinceLastSync;

			case ReminderStage.TwentyFourToThirtySix:
				return NormalizeInterval(ReminderIntervalAfter24Hours, now);

			case ReminderStage.ThirtySixToFortyEight:
				return NormalizeInterval(ReminderIntervalAfter36Hours, now);

			case ReminderStage.BeyondFortyEight:
				return NormalizeInterval(ReminderIntervalAfter48Hours, now);

			default:
				return null;
		}
	}

	/// <summary>
	/// Example: a 30-minute interval with the last reminder 10 minutes ago gives 20 minutes; with
	/// no reminder recorded the full interval is used, and an overdue one gives zero.
	/// </summary>
	TimeSpan NormalizeInterval(TimeSpan interval, DateTime now)
	{
		DateTime? lastReminder;
		using (gate.EnterScope())
		{
			lastReminder = lastReminderSentAt;
		}

		if (!lastReminder.HasValue)
			return interval;

		TimeSpan elapsedSinceReminder = now - lastReminder.Value;
		TimeSpan normalized = interval - elapsedSinceReminder;

		if (normalized <= TimeSpan.Zero)
			return TimeSpan.Zero;

		return normalized;
	}

	TimeSpan GetIntervalForStage(ReminderStage stage)
	{
		switch (stage)
		{
			case ReminderStage.TwelveHours:
				return TimeSpan.MaxValue;

			case ReminderStage.TwentyFourToThirtySix:
				return ReminderIntervalAfter24Hours;

			case ReminderStage.ThirtySixToFortyEight:
				return ReminderIntervalAfter36Hours;

			case ReminderStage.BeyondFortyEight:
				return ReminderIntervalAfter48Hours;

			default:
				return TimeSpan.MaxValue;
		}
	}

	/// <summary>
	/// Called from Check with gate held; the eventsSubscribed flag prevents double subscription.
	/// </summary>
	void SubscribeToEvents()
	{
		if (eventsSubscribed)
			return;

		eventBus.Subscribe(this);
		networkStatusMonitor.StatusChanged += OnNetworkStatusChanged;
		eventsSubscribed = true;
	}

	/// <summary>
	/// Only a change to Available starts an evaluation, letting reminders that were held back for
	/// lack of network appear.
	/// </summary>
	void OnNetworkStatusChanged(object? sender, NetworkStatusEventArgs e)
	{
		if (e.NetworkStatus != NetworkStatus.Available)
			return;

		if (!monitoringActive)
			return;

		// ReSharper disable once MethodSupportsCancellation
		EvaluateAsync(CancellationToken.None).RunAndForget();
	}

	/// <summary>
	/// Stops the timer in the background; nothing is rescheduled until OnEnterForeground evaluates
	/// again.
	/// </summary>
	[Subscribe(EventHandlerType.MainThread)]
	void OnEnterBackground(EnterBackgroundEvent @event)
	{
		using (gate.EnterScope())
		{
			isForeground = false;
			StopTimer();
		}
	}

	[Subscribe(EventHandlerType.MainThread)]
	void OnEnterForeground(EnterForegroundEvent @event)
	{
		using (gate.EnterScope())
		{
			isForeground = true;
		}

		// ReSharper disable once MethodSupportsCancellation
		EvaluateAsync(CancellationToken.None).RunAndForget();
	}

	/// <summary>
	/// A completed sync usually drops the elapsed time below 12 hours, so this evaluation schedules
	/// the None-stage wait.
	/// </summary>
	[Subscribe(EventHandlerType.MainThread)]
	void OnDataSynchronized(DataSynchronizedEvent @event)
	{
		// ReSharper disable once MethodSupportsCancellation
		EvaluateAsync(CancellationToken.None).RunAndForget();
	}

	[Subscribe(EventHandlerType.MainThread)]
	void OnDataSyncFailedOrCancelled(DataSyncFailedOrCancelledEvent @event)
	{
		// ReSharper disable once MethodSupportsCancellation
		EvaluateAsync(CancellationToken.None).RunAndForget();
	}

	/// <summary>
	/// Stages in ascending order of elapsed time since the last sync.
	/// </summary>
	enum ReminderStage
	{
		None = 0,
		TwelveHours = 1,
		TwentyFourToThirtySix = 2,
		ThirtySixToFortyEight = 3,
		BeyondFortyEight = 4
	}
}
