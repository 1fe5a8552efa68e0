/*
 * Decides what happens when a BTE task is completed while the torque capture session holds no peak
 * torque for it. EvaluateAsync first builds a MissingTorqueContext from the capture records, the
 * stored task, its torque details and any manual expected torque. A null context means there is
 * nothing to guard. Otherwise, if the wrench connection is available, the user is asked to type
 * the actual torque. If it is not, the user is asked to confirm completing anyway.
 * StageManualEntry then puts a chosen manual value into the capture session for the length of a
 * disposable scope.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Guards BTE completion against a connected torque tool that did not return an actual torque.
/// </summary>
public sealed class BteMissingTorqueCompletionGuard : IBteMissingTorqueCompletionGuard
{
	private readonly IDataActionExecutor dataActionExecutor;
	private readonly IHasUserSession hasUserSession;
	private readonly IFileManager fileManager;
	private readonly ISnapOnTorqueCaptureSession torqueCaptureSession;
	private readonly IMessagePresenter messagePresenter;
	private readonly IViewModelNavigator navigator;
	private readonly ISnapOnWrenchConnectionStateProvider connectionStateProvider;
	private readonly ILogger logger;

	/// <summary>
	/// Initializes a new instance of the <see cref="BteMissingTorqueCompletionGuard"/> class.
	/// </summary>
	public BteMissingTorqueCompletionGuard(
		IDataActionExecutor dataActionExecutor,
		IHasUserSession hasUserSession,
		IFileManager fileManager,
		ISnapOnTorqueCaptureSession torqueCaptureSession,
		IMessagePresenter messagePresenter,
		IViewModelNavigator navigator,
		ISnapOnWrenchConnectionStateProvider connectionStateProvider)
	{
		// Every dependency is required, so a missing registration fails here rather than later
		// during a completion.
		this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
		this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
		this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
		this.torqueCaptureSession = torqueCaptureSession ?? throw new ArgumentNullException(nameof(torqueCaptureSession));
		this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
		this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
		this.connectionStateProvider = connectionStateProvider ?? throw new ArgumentNullException(nameof(connectionStateProvider));
		logger = Logging.GetLogger<BteMissingTorqueCompletionGuard>();
	}

	/// <summary>
	/// Evaluates whether the active torque task has a missing actual torque value.
	/// </summary>
	public async Task<BteMissingTorqueResult> EvaluateAsync(long taskId, IViewPresenterOptions? presenterOptions = null, CancellationToken ct = default)
	{
		// Cancellation is checked before any session or database access.
		ct.ThrowIfCancellationRequested();
		MissingTorqueContext? context;
		try
		{
			context = await GetContextAsync(taskId, ct);
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			// Lookup failures other than cancellation are logged and return the default result, so
			// a failed check does not block completion; cancellation still propagates.
			logger.LogWarning(ex, "BTE missing torque completion check failed for task {TaskId}", taskId);
			return default;
		}

		if (context is null)
		{
			return default;
		}

		// With no connection only a confirmation is offered, because manual entry needs the unit
		// choices that are loaded only while the connection is available.
		return connectionStateProvider.IsAvailable
			? await AskForManualEntryAsync(taskId, context, presenterOptions, ct)
			: await ConfirmCompleteAnywayAsync(taskId, ct);
	}

	/// <summary>
	/// Stages manual entry for a completion attempt and returns a scope that clears it unless stored.
	/// </summary>
	public IDisposable StageManualEntry(long taskId, SnapOnManualActualTorque manualActual)
	{
		ArgumentNullException.ThrowIfNull(manualActual);
		// The value is written to the capture session immediately; disposing the returned scope
		// calls ClearManualActualTorque for the same task.
		torqueCaptureSession.SetManualActualTorque(taskId, manualActual);
		return new StagedManualEntry(torqueCaptureSession, taskId);
	}

	private async Task<BteMissingTorqueResult> ConfirmCompleteAnywayAsync(long taskId, CancellationToken ct)
	{
		var answer = await messagePresenter.Present(
			messageTitle: AppResources.BteTorqueValueNotReceivedTitle,
			messageText: AppResources.BteTorqueValueNotReceivedMessage,
			hasConfirmButton: true,
			confirmationText: AppResources.BteCompleteAnyway,
			dismissText: AppResources.BteGoBack,
			ct: ct);

		// A missing presenter result counts the same as pressing the dismiss button and returns
		// GoBack.
		if (answer is null || !await answer.Result)
		{
			return new BteMissingTorqueResult(BteMissingTorqueDecision.GoBack, null);
		}

		// The records are read again after the prompt, so a reading that arrived while the dialog
		// was open yields the default result instead of CompleteAnyway.
		return ActualTorqueReceived(taskId)
			? default
			: new BteMissingTorqueResult(BteMissingTorqueDecision.CompleteAnyway, null);
	}

	private async Task<BteMissingTorqueResult> AskForManualEntryAsync(
		long taskId,
		MissingTorqueContext context,
		IViewPresenterOptions? presenterOptions,
		CancellationToken ct)
	{
		var result = await navigator.Navigate<BteManualTorqueEntryViewModel, BteManualTorqueEntryViewModel.Parameter>(
			new BteManualTorqueEntryViewModel.Parameter
			{
				TargetValue = context.TargetValue,
				TargetUnit = context.TargetUnit,
				Units = context.TargetUnit.HasValue
					? Array.Empty<BteManualTorqueUnitChoice>()
					: GetUnitChoices(context.UnitChoices)
			},
			presenterOptions,
			ct);

		var manualEntry = result is null ? null : await result.Result;
		if (manualEntry is null)
		{
			return new BteMissingTorqueResult(BteMissingTorqueDecision.GoBack, null);
		}

		// This re-check stops a late wrench reading from being overwritten by the typed value.
		if (ActualTorqueReceived(taskId))
		{
			return default;
		}

		// The manual record keeps the target, the technician, the entry time and the connection
		// state at that moment, alongside the typed value.
		return new BteMissingTorqueResult(
			BteMissingTorqueDecision.ManualEntry,
			new SnapOnManualActualTorque(
				Value: manualEntry.Value,
				Unit: manualEntry.Unit,
				UnitText: manualEntry.UnitText,
				TargetValue: context.TargetValue,
				TargetUnit: context.TargetUnit,
				TechnicianUserId: hasUserSession.UserSession.UserId,
				EnteredAtUtc: DateTimeOffset.UtcNow,
				TaskId: taskId,
				ToolConnectionStatus: connectionStateProvider.Current.State.ToString(),
				ExpectedPrefix: context.ExpectedPrefix,
				TargetBlocked: context.TargetBlocked));
	}

	private static IReadOnlyList<BteManualTorqueUnitChoice> GetUnitChoices(IReadOnlyList<string> configuredChoices)
	{
		// Configured strings that do not parse are dropped, so two strings of which one parses
		// give a single choice that keeps its raw text.
		var choices = configuredChoices
			.Select(it => SnapOnTorqueUnitParser.TryParse(it, out var unit) ? new BteManualTorqueUnitChoice(it, unit) : null)
			.Where(it => it is not null)
			.ToList()!;

		// If nothing parses, or nothing is configured, the default unit list is shown with display
		// strings generated from each unit.
		return choices.Count > 0
			? choices
			: BteManualExpectedTorqueViewModel.Units
				.Select(it => new BteManualTorqueUnitChoice(SnapOnTorqueUnitParser.ToDisplayString(it), it))
				.ToList();
	}

	private bool ActualTorqueReceived(long taskId)
	{
		var records = torqueCaptureSession.GetRecords(taskId);
		// Only the most recent record counts: an earlier peak followed by a record without one
		// still reads as missing.
		return records is { Count: > 0 } && records[^1].PeakTorque.HasValue;
	}

	private async Task<MissingTorqueContext?> GetContextAsync(long taskId, CancellationToken ct)
	{
		// This check runs before the database is touched, so a task that already has a reading
		// costs no query.
		if (ActualTorqueReceived(taskId))
		{
			return null;
		}

		return await dataActionExecutor.Run(async (dc, innerCt) =>
		{
			var task = await dc.Set<DeviceTask>()
				.Include(it => it.TaskTemplate)
				.FirstOrDefaultAsync(it => it.Id == taskId, innerCt);

			// Tasks without a device, or whose template description is not BTE-torque enabled, are
			// not guarded.
			if (task?.DeviceId is null || !hasUserSession.IsBteTorqueEnabled(task.TaskTemplate?.Description))
			{
				return null;
			}

			var details = await new GetTorqueManagementTaskDetailsAction(task, fileManager, hasUserSession)
			{
				IncludeUnitChoices = connectionStateProvider.IsAvailable
			}.Execute(dc, innerCt);

			var manual = torqueCaptureSession.GetManualExpectedTorque(taskId);
			// A manual expected torque that applies at completion takes precedence over the
			// configured expected entries.
			if (SnapOnExpectedTorqueSelector.AppliesManualExpectedTorqueAtCompletion(details, manual))
			{
				return new MissingTorqueContext(manual.Value, manual.Unit);
			}

			var selection = SnapOnExpectedTorqueSelector.Select(details?.ExpectedTorqueEntries);
			// A blocked selection still returns a context, so the user is prompted even though no
			// usable target value exists.
			if (selection.Kind == SnapOnExpectedTorqueSelectionKind.Blocked)
			{
				return GetUnusableTargetContext(details);
			}
			if (selection.Kind == SnapOnExpectedTorqueSelectionKind.Selected)
			{
				return new MissingTorqueContext(selection.Value, selection.Unit);
			}

			// With nothing selected and no connection, null is returned and completion goes ahead
			// without a prompt.
			return connectionStateProvider.IsAvailable
				? new MissingTorqueContext(ExpectedPrefix: details?.ExpectedTorqueEntryPrefix, UnitChoices: details?.ExpectedTorqueUnitChoices ?? [])
				: null;
		}, ct);
	}

	private sealed record MissingTorqueContext(
		decimal? TargetValue = null,
		SnapOnTorqueUnit? TargetUnit = null,
		string? ExpectedPrefix = null,
		IReadOnlyList<string>? UnitChoices = null,
		bool TargetBlocked = false)
	{
		/// <summary>
		/// Redeclaring the property turns a null argument into an empty list, so readers never need
		/// a null check.
		/// </summary>
		public IReadOnlyList<string> UnitChoices { get; } = UnitChoices ?? [];
	}

	private sealed class StagedManualEntry : IDisposable
	{
		private ISnapOnTorqueCaptureSession session;
		private long taskId;

		public StagedManualEntry(ISnapOnTorqueCaptureSession session, long taskId)
		{
			this.session = session;
			this.taskId = taskId;
		}

		/// <summary>
		/// Disposing clears the staged value on every call, whether or not it was used.
		/// </summary>
		public void Dispose() => session.ClearManualActualTorque(taskId);
	}

	private static MissingTorqueContext? GetUnusableTargetContext(TorqueManagementTaskDetailsModel? details)
	{
		// Only the first expected entry's raw unit is tried; when it parses, that unit becomes the
		// target unit, which hides the unit list.
		if (SnapOnTorqueUnitParser.TryParse(details?.ExpectedTorqueEntries.FirstOrDefault()?.RawUnit, out var unit))
		{
			return new MissingTorqueContext(TargetUnit: unit, TargetBlocked: true);
		}

		var choices = details?.ExpectedTorqueUnitChoices ?? [];
		// Otherwise the configured unit choices are offered, and the context carries no target
		// value in either case.
		return new MissingTorqueContext(UnitChoices: choices, TargetBlocked: true);
	}
}
