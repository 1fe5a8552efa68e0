/*
 * Tracks the current app run's state and recent activities under one lock, and saves the run in a
 * setting store so the next launch can tell how the previous run ended. StartRun must run first;
 * every public entry point starts it lazily through EnsureCurrentRun. It reads the prior run,
 * classifies its exit and replaces it with a fresh Active run. Each later event becomes an
 * activity, the run's state is resolved, and the run is saved according to the requested
 * persistence mode, with a Sentry breadcrumb added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Diagnostics
{
	public sealed class AppRunDiagnostics : IAppRunDiagnostics
	{
		/// <summary>
		/// StartRun reads the previous run and writes the new run under this same key, so the
		/// previous run can be read only until StartRun saves the new one.
		/// </summary>
		private const string StateKey = "AppRunDiagnostics.State";
		private const string MemoryCheckpointEventType = "MemoryCheckpoint";
		/// <summary>
		/// Sanitize keeps at most 12 properties, and Truncate cuts keys, values, event types and
		/// names to 160 characters.
		/// </summary>
		private const int MaxProperties = 12;
		private const int MaxPropertyLength = 160;
		/// <summary>
		/// The recent list keeps the newest 20 recorded activities and drops older ones from the
		/// front.
		/// </summary>
		private const int RecentActivityLimit = 20;
		/// <summary>
		/// Minimum gap between two Throttled writes; Immediate writes do not reset this clock.
		/// </summary>
		private static readonly TimeSpan ThrottledPersistInterval = TimeSpan.FromSeconds(15);
		private readonly ISettingStore store;
		private readonly Func<DateTimeOffset> utcNow;
		private readonly ILogger logger;
		private readonly Lock sync = new();
		/// <summary>
		/// Stays null until StartRun runs; methods that need it go through EnsureCurrentRun.
		/// </summary>
		private AppRunDiagnosticState currentRun;
		private AppRunStartupDiagnostic startupDiagnostic;
		private DateTimeOffset? lastThrottledPersistUtc;

		public AppRunDiagnostics(ISettingStore store, Func<DateTimeOffset> utcNow = null)
		{
			this.store = store ?? throw new ArgumentNullException(nameof(store));
			this.utcNow = utcNow ?? (() => DateTimeOffset.UtcNow);
			this.logger = Logging.GetLogger<AppRunDiagnostics>();
		}

		public AppRunDiagnostics(ISettingStoreFactory settingStoreFactory)
			: this(settingStoreFactory.GetStore(Guid.Empty))
		{
		}

		public AppRunStartupDiagnostic StartupDiagnostic
		{
			get
			{
				using (sync.EnterScope())
					return startupDiagnostic;
			}
		}

		/// <summary>
		/// Later calls return the cached result. The order matters because the prior run is stored
		/// under the same key. It must be read and classified before PersistCurrentRun overwrites
		/// it.
		/// </summary>
		public AppRunStartupDiagnostic StartRun()
		{
			using (sync.EnterScope())
			{
				if (currentRun is not null)
					return startupDiagnostic;

				var previousRun = ReadState();
				var classification = Classify(previousRun);
				currentRun = CreateCurrentRun(AppRunState.Active);
				PersistCurrentRun();

				// The summary line and the per-activity checkpoint lines are both written only
				// when Information logging is enabled.
				if (logger.IsEnabled(LogLevel.Information))
				{
					logger.LogInformation("App run diagnostics startup: PreviousRunClassification={PreviousRunClassification}, PreviousRunId={PreviousRunId}, PreviousStatus={PreviousStatus}, LastActivity={LastActivity}, LastActivityAtUtc={LastActivityAtUtc}",
						classification,
						previousRun?.RunId,
						previousRun?.State,
						previousRun?.LastActivity?.Name,
						previousRun?.LastActivity?.TimestampUtc);
					LogPreviousRunActivities(classification, previousRun);
				}
				TrackStartupInSentry(classification, previousRun);

				startupDiagnostic = new AppRunStartupDiagnostic(classification, previousRun, currentRun);
				return startupDiagnostic;
			}
		}

		/// <summary>
		/// A generic activity sets the state to Active unless the run is Backgrounded or
		/// Terminating. Persistence decides the store write: Immediate always writes, Throttled
		/// writes at most every 15 seconds, and InMemoryOnly never writes.
		/// </summary>
		public void RecordActivity(string eventType, string name, IEnumerable<KeyValuePair<string, string>> properties = null, AppRunActivityPersistence persistence = AppRunActivityPersistence.Immediate)
		{
			using (sync.EnterScope())
			{
				// EnsureCurrentRun may call StartRun while this thread already holds sync, which
				// re-enters the lock.
				if (!EnsureCurrentRun())
					return;

				var activity = new AppRunActivity
				{
					EventType = Truncate(eventType),
					Name = Truncate(name),
					TimestampUtc = utcNow(),
					Properties = Sanitize(properties),
					Memory = DiagnosticMemoryLogger.CaptureSnapshot()
				};
				SetCurrentActivity(activity, persistence);
				Touch(GetActivityState(), persistence);
			}
		}

		public void MarkInactive() => MarkState(AppRunState.Inactive, "Lifecycle", "OnResignActivation");

		public void MarkBackgrounded() => MarkState(AppRunState.Backgrounded, "Lifecycle", "DidEnterBackground");

		public void MarkForegrounded() => MarkState(AppRunState.Foregrounded, "Lifecycle", "WillEnterForeground");

		public void MarkActivated() => MarkState(AppRunState.Active, "Lifecycle", "OnActivated");

		public void MarkTerminating() => MarkState(AppRunState.Terminating, "Lifecycle", "WillTerminate");

		public void MarkMemoryWarning() => MarkState(AppRunState.MemoryWarning, "Memory", "ReceiveMemoryWarning");

		/// <summary>
		/// Only the exception type name is kept, and the message is cleared; a null exception
		/// leaves the type name null. Once ManagedCrash is set, ResolveRunState keeps it for the
		/// rest of the run, so the next launch classifies this run as a managed crash.
		/// </summary>
		public void MarkManagedCrash(Exception exception)
		{
			using (sync.EnterScope())
			{
				if (!EnsureCurrentRun())
					return;

				currentRun.ManagedCrashExceptionType = exception?.GetType().Name;
				currentRun.ManagedCrashMessage = null;
				var activity = new AppRunActivity
				{
					EventType = "Crash",
					Name = "ManagedUnhandledException",
					TimestampUtc = utcNow(),
					Memory = DiagnosticMemoryLogger.CaptureSnapshot()
				};
				SetCurrentActivity(activity, AppRunActivityPersistence.Immediate);
				Touch(AppRunState.ManagedCrash, AppRunActivityPersistence.Immediate);
				logger.LogWarning(exception, "App run diagnostics marked managed crash: RunId={RunId}, ExceptionType={ExceptionType}", currentRun.RunId, currentRun.ManagedCrashExceptionType);
			}
		}

		/// <summary>
		/// Shared path for lifecycle and memory callbacks: each one becomes a recent activity and
		/// is saved at once, and the requested state passes through ResolveRunState.
		/// </summary>
		private void MarkState(AppRunState state, string eventType, string name)
		{
			using (sync.EnterScope())
			{
				if (!EnsureCurrentRun())
					return;

				var activity = new AppRunActivity
				{
					EventType = eventType,
					Name = name,
					TimestampUtc = utcNow(),
					Memory = DiagnosticMemoryLogger.CaptureSnapshot()
				};
				SetCurrentActivity(activity, AppRunActivityPersistence.Immediate);
				Touch(state, AppRunActivityPersistence.Immediate);
			}
		}

		/// <summary>
		/// LastActivity is always replaced. InMemoryOnly activities and MemoryCheckpoint events
		/// stay out of the recent list, so they cannot push out other entries. Trimming works from
		/// the front: with 21 entries, RemoveRange(0, 1) drops the oldest and leaves 20.
		/// </summary>
		private void SetCurrentActivity(AppRunActivity activity, AppRunActivityPersistence persistence)
		{
			currentRun.LastActivity = activity;
			if (persistence == AppRunActivityPersistence.InMemoryOnly || activity.EventType == MemoryCheckpointEventType)
				return;

			currentRun.RecentActivities ??= new List<AppRunActivity>();
			currentRun.RecentActivities.Add(activity);
			if (currentRun.RecentActivities.Count > RecentActivityLimit)
				currentRun.RecentActivities.RemoveRange(0, currentRun.RecentActivities.Count - RecentActivityLimit);
		}

		/// <summary>
		/// Returns whether a run exists after lazily starting one.
		/// </summary>
		private bool EnsureCurrentRun()
		{
			if (currentRun is not null)
				return true;

			StartRun();
			return currentRun is not null;
		}

		/// <summary>
		/// A failed read is logged and treated as no previous run, which Classify turns into None.
		/// </summary>
		private AppRunDiagnosticState ReadState()
		{
			try
			{
				return store.Get<AppRunDiagnosticState>(StateKey, null);
			}
			catch (Exception ex)
			{
				logger.LogWarning(ex, "Unable to read previous app run diagnostics state");
				return null;
			}
		}

		/// <summary>
		/// State and time are updated in memory on every call. The store write depends on the
		/// persistence mode, but the Sentry breadcrumb is added whether or not the run was saved.
		/// </summary>
		private void Touch(AppRunState state, AppRunActivityPersistence persistence)
		{
			var runState = ResolveRunState(state);
			currentRun.State = runState;
			currentRun.UpdatedUtc = utcNow();
			if (ShouldPersist(persistence, currentRun.UpdatedUtc))
				PersistCurrentRun();

			TrackActivityInSentry(currentRun.LastActivity, runState);
		}

		/// <summary>
		/// ManagedCrash is kept once set. A memory warning does not replace Backgrounded or
		/// Terminating, so a warning received in the background still lets the next launch classify
		/// the run by that state. Any other request replaces the state.
		/// </summary>
		private AppRunState ResolveRunState(AppRunState nextState)
		{
			if (currentRun.State is AppRunState.ManagedCrash)
				return AppRunState.ManagedCrash;
			if (nextState is AppRunState.MemoryWarning && currentRun.State is AppRunState.Backgrounded or AppRunState.Terminating)
				return currentRun.State;

			return nextState;
		}

		private bool ShouldPersist(AppRunActivityPersistence persistence, DateTimeOffset timestamp)
		{
			if (persistence == AppRunActivityPersistence.Immediate)
				return true;
			return persistence == AppRunActivityPersistence.Throttled && ShouldPersistThrottledActivity(timestamp);
		}

		/// <summary>
		/// Example: Throttled calls at 0 s, 10 s and 16 s are saved at 0 s, skipped at 10 s (the 10
		/// s gap is under 15 s) and saved at 16 s (the gap is 16 s).
		/// </summary>
		private bool ShouldPersistThrottledActivity(DateTimeOffset timestamp)
		{
			if (lastThrottledPersistUtc.HasValue && timestamp - lastThrottledPersistUtc.Value < ThrottledPersistInterval)
				return false;

			lastThrottledPersistUtc = timestamp;
			return true;
		}

		/// <summary>
		/// Any state other than Backgrounded or Terminating becomes an Active request.
		/// ResolveRunState still keeps ManagedCrash.
		/// </summary>
		private AppRunState GetActivityState() => currentRun.State is AppRunState.Backgrounded or AppRunState.Terminating ? currentRun.State : AppRunState.Active;

		/// <summary>
		/// A failed write is logged and swallowed; the run stays in memory and callers cannot tell
		/// whether it was saved.
		/// </summary>
		private void PersistCurrentRun()
		{
			try
			{
				store.Set(StateKey, currentRun);
			}
			catch (Exception ex)
			{
				logger.LogWarning(ex, "Unable to persist app run diagnostics state");
			}
		}

		private AppRunDiagnosticState CreateCurrentRun(AppRunState state)
		{
			var now = utcNow();
			return new AppRunDiagnosticState
			{
				RunId = Guid.NewGuid().ToString("N"),
				StartedUtc = now,
				UpdatedUtc = now,
				State = state,
				Memory = DiagnosticMemoryLogger.CaptureSnapshot()
			};
		}

		/// <summary>
		/// No stored state gives None, and Terminating counts as a clean exit. Any state without a
		/// crash, terminate or background marker, such as Active, Inactive, Foregrounded or
		/// MemoryWarning, counts as an unclean exit.
		/// </summary>
		private static AppRunExitClassification Classify(AppRunDiagnosticState previousRun) => previousRun?.State switch
		{
			AppRunState.ManagedCrash => AppRunExitClassification.ManagedCrash,
			AppRunState.Terminating => AppRunExitClassification.CleanExit,
			AppRunState.Backgrounded => AppRunExitClassification.Backgrounded,
			null => AppRunExitClassification.None,
			_ => AppRunExitClassification.UncleanExitNoManagedCrashMarker
		};

		private static Dictionary<string, string> Sanitize(IEnumerable<KeyValuePair<string, string>> properties)
		{
			var result = new Dictionary<string, string>();
			if (properties is null)
				return result;

			// The filter runs before Take, so invalid pairs do not use up the 12 slots. When two
			// keys become equal after truncation, TryAdd keeps the first one, e.g. two
			// 200-character keys that share their first 160 characters.
			foreach (var pair in properties.Where(pair => !string.IsNullOrWhiteSpace(pair.Key) && pair.Value is not null).Take(MaxProperties))
				result.TryAdd(Truncate(pair.Key), Truncate(pair.Value));

			return result;
		}

		private static string Truncate(string value)
		{
			return value is { Length: > MaxPropertyLength } ? value[..MaxPropertyLength] : value;
		}

		/// <summary>
		/// The previous run's checkpoints are written to the log only after an unclean exit,
		/// numbered from 1 to the activity count.
		/// </summary>
		private void LogPreviousRunActivities(AppRunExitClassification classification, AppRunDiagnosticState previousRun)
		{
			if (classification != AppRunExitClassification.UncleanExitNoManagedCrashMarker || previousRun is null)
				return;

			var activities = GetPreviousRunActivities(previousRun);
			for (var i = 0; i < activities.Count; i++)
			{
				var activity = activities[i];
				var properties = string.Join(", ", (activity.Properties ?? new Dictionary<string, string>()).Select(it => $"{it.Key}={it.Value}"));
				logger.LogInformation("Previous app run checkpoint {CheckpointIndex}/{CheckpointCount}: TimestampUtc={TimestampUtc}, EventType={EventType}, Name={Name}, ManagedMemoryMb={ManagedMemoryMb}, PressureLevel={PressureLevel}, Properties={Properties}",
					i + 1,
					activities.Count,
					activity.TimestampUtc,
					activity.EventType,
					activity.Name,
					activity.Memory?.ManagedMemoryMb,
					activity.Memory?.PressureLevel,
					properties);
			}
		}

		/// <summary>
		/// Falls back to the single last activity when the recent list is null or empty, as happens
		/// when only InMemoryOnly or MemoryCheckpoint activities were recorded.
		/// </summary>
		private static IReadOnlyList<AppRunActivity> GetPreviousRunActivities(AppRunDiagnosticState previousRun)
		{
			if (previousRun.RecentActivities is { Count: > 0 })
				return previousRun.RecentActivities;
			return previousRun.LastActivity is null ? Array.Empty<AppRunActivity>() : new[] { previousRun.LastActivity };
		}

		/// <summary>
		/// Tags the scope with the previous exit and the last activity name, so later events carry
		/// them. After an unclean exit, each prior activity becomes a breadcrumb, then a summary
		/// breadcrumb is added. Failures go to ExceptionHandler.OnIgnoredException, so startup
		/// carries on.
		/// </summary>
		private static void TrackStartupInSentry(AppRunExitClassification classification, AppRunDiagnosticState previousRun)
		{
			try
			{
				if (!BranchBehaviors.IsSentryCrashReportingEnabled || !Sentry.SentrySdk.IsEnabled)
					return;

				var activities = previousRun is null ? Array.Empty<AppRunActivity>() : GetPreviousRunActivities(previousRun);
				Sentry.SentrySdk.ConfigureScope(scope =>
				{
					scope.SetTag("zenvivan.previous_run_exit", classification.ToString());
					if (previousRun?.LastActivity?.Name is not null)
						scope.SetTag("zenvivan.previous_activity", previousRun.LastActivity.Name);
				});
				if (classification == AppRunExitClassification.UncleanExitNoManagedCrashMarker)
				{
					foreach (var activity in activities)
					{
						var data = new Dictionary<string, string>
						{
							["timestampUtc"] = activity.TimestampUtc.ToString("O"),
							["eventType"] = activity.EventType ?? string.Empty,
							["managedMemoryMb"] = activity.Memory?.ManagedMemoryMb.ToString() ?? string.Empty,
							["pressureLevel"] = activity.Memory?.PressureLevel.ToString() ?? string.Empty
						};
						// TryAdd lets the fixed keys win over activity properties that have the
						// same name.
						foreach (var pair in activity.Properties ?? new Dictionary<string, string>())
							data.TryAdd(pair.Key, pair.Value);
						Sentry.SentrySdk.AddBreadcrumb(activity.Name, "app_run.previous", data: data);
					}
				}
				var startupData = new Dictionary<string, string>
				{
					["previousRunExit"] = classification.ToString(),
					["previousRunId"] = previousRun?.RunId ?? string.Empty,
					["previousStatus"] = previousRun?.State.ToString() ?? string.Empty,
					["previousLastActivity"] = previousRun?.LastActivity?.Name ?? string.Empty,
					["previousActivityCount"] = activities.Count.ToString()
				};
				Sentry.SentrySdk.AddBreadcrumb("App run diagnostics startup", data: startupData);
			}
			catch (Exception ex)
			{
				ExceptionHandler.OnIgnoredException(ex);
			}
		}

		/// <summary>
		/// Called on every Touch. Properties are merged after the fixed keys, so a property named
		/// state or eventType is ignored. The breadcrumb category is app_run followed by a dot and
		/// the event type.
		/// </summary>
		private static void TrackActivityInSentry(AppRunActivity activity, AppRunState state)
		{
			try
			{
				if (activity is null || !BranchBehaviors.IsSentryCrashReportingEnabled || !Sentry.SentrySdk.IsEnabled)
					return;

				var data = new Dictionary<string, string>
				{
					["state"] = state.ToString(),
					["eventType"] = activity.EventType,
					["managedMemoryMb"] = activity.Memory?.ManagedMemoryMb.ToString() ?? string.Empty,
					["pressureLevel"] = activity.Memory?.PressureLevel.ToString() ?? string.Empty
				};
				foreach (var pair in activity.Properties)
					data.TryAdd(pair.Key, pair.Value);
				Sentry.SentrySdk.AddBreadcrumb(activity.Name, "app_run." + activity.EventType, data: data);
			}
			catch (Exception ex)
			{
				ExceptionHandler.OnIgnoredException(ex);
			}
		}
	}
}
