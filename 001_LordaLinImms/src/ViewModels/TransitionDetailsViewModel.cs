/*
 * Edits a TransitionDetailsModel received through SetParameter and returns it through the Result
 * task. Commands let the user pick one state reason from a single-select picker, clear the state
 * reason or the expected release date, save, or close. Save sanitizes and validates the model and
 * completes Result with it only when validation reports nothing. Dispose completes Result with
 * null if nothing else did, so a caller awaiting Result always gets an answer once the view model
 * is disposed. Close and save decide dirtiness through IsFormDirty, which reads the model's
 * IsModified flag.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Concurrency;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class TransitionDetailsViewModel :
	FormViewModel<TransitionDetailsViewModel.Parameter>,
	IViewModel<TransitionDetailsViewModel.Parameter, TransitionDetailsModel>
{
	/// <summary>
	/// RunContinuationsAsynchronously keeps a caller awaiting Result from running inline inside
	/// Save or Dispose when the result is set.
	/// </summary>
	private readonly TaskCompletionSource<TransitionDetailsModel?> result =
		new(TaskCreationOptions.RunContinuationsAsynchronously);

	[Reactive]
	private TransitionDetailsModel model;

	/// <summary>
	/// Gets the task that returns the result of the view model.
	/// </summary>
	public Task<TransitionDetailsModel?> Result => result.Task;

	public ReactiveCommand<Unit, Unit> ShowStateReasonsCommand { get; }

	public ReactiveCommand<Unit, Unit> DeleteStateReasonCommand { get; }

	public ReactiveCommand<Unit, Unit> DeleteExpectedReleaseDateCommand { get; }

	public ReactiveCommand<Unit, Unit> SaveCommand { get; }

	public ReactiveCommand<Unit, Unit> CloseCommand { get; }

	public TransitionDetailsViewModel(
		IViewModelNavigator navigator,
		IAnalyticsManager analyticsManager,
		IMessagePresenter messagePresenter)
		: base(navigator, analyticsManager, messagePresenter)
	{
		ShowStateReasonsCommand = LockableReactiveCommand.CreateFromTask(
			ShowStateReasonSelectionAsync);

		DeleteStateReasonCommand = ReactiveCommand.Create(() => { DoDeleteStateReason(); });

		DeleteExpectedReleaseDateCommand = ReactiveCommand.Create(() => { DoDeleteExpectedReleaseDate(); });

		SaveCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(Save));

		CloseCommand = ReactiveCommand.Create(() => { Close(); });
	}

	public override void Dispose()
	{
		// A null result means the view went away without a successful save.
		if (!result.Task.IsCompleted)
		{
			result.TrySetResult(null);
		}

		base.Dispose();
	}

	public override void SetParameter(Parameter parameter)
	{
		base.SetParameter(parameter);

		Model = parameter.TransitionDetailsModel;
	}

	/// <summary>
	/// A missing model counts as not dirty, so closing is not blocked by it.
	/// </summary>
	protected override bool IsFormDirty() => Model?.IsModified == true;

	private async Task ShowStateReasonSelectionAsync(
		CancellationToken ct = default)
	{
		// For analytics tracking
		await AnalyticsManager.Add(GetType(), "TransitionDetailsViewShowStateReasons", nameof(ShowStateReasonSelectionAsync));

		if (Model == null)
			throw new ArgumentNullException(nameof(Model));

		ct.ThrowIfCancellationRequested();

		// The snapshot feeds both the picker items and the id lookup after selection, so both use
		// the same reasons.
		var stateReasons = Model.StateReasons.ToList();
		var itemList = stateReasons.OrderBy(
				it => it.Name).Select(
				it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name)
			).ToList();
		// The picker pre-selects the current state reason's id, or nothing when none is set, and
		// allows only one choice.
		ItemPickerViewModel? picker =
			await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(
				new() {
					Title = AppResources.StateReasons,
					SelectedIds = Model.StateReason is { } uom ? [uom.Id] : [],
					Items = itemList,
					IsSingleValue = true
				},
				ViewPresenterOptionsProvider.GetOptions(),
				ct);

		// A null picker leaves the model untouched.
		if (picker is not null)
		{
			ISet<long>? selectedIds = null;

			// A cancelled picker is handled the same as an empty selection.
			try
			{
				selectedIds = await picker.Result;
			}
			catch (OperationCanceledException) { }

			// An empty or null selection keeps the current state reason. Only the first selected
			// id is used, and First throws if that id is not in the snapshot.
			if (selectedIds?.Any() == true)
			{
				var stateReason = stateReasons.First(it => it.Id == selectedIds.First());

				if (stateReason is null)
					throw new InvalidOperationException(nameof(stateReason));

				Model.StateReason = stateReason;
			}
		}
	}

	private void DoDeleteStateReason()
	{
		// For analytics tracking
		AnalyticsManager.Add(GetType(), "TransitionDetailsViewDeleteStateReason", nameof(DoDeleteStateReason), AnalyticsEventProperties.WithId(Model.StateReason?.SyncId)).RunAndForget(false);

		Model.StateReason = null;
	}

	private void DoDeleteExpectedReleaseDate()
	{
		// For analytics tracking
		AnalyticsManager.Add(GetType(), "TransitionDetailsViewDeleteExpectedReleaseDate", nameof(DoDeleteExpectedReleaseDate)).RunAndForget(false);

		Model.ExpectedReleaseDate = null;
	}

	private async Task Save(CancellationToken ct = default)
	{
		// For analytics tracking
		AnalyticsManager.Add(GetType(), "TransitionDetailsViewSave", nameof(Save), AnalyticsEventProperties.WithId(Model.Transition?.SyncId)).RunAndForget(false);

		// Sanitizing runs first, so validation checks the sanitized values.
		Model.Sanitize();

		var invalidProperties = Model.ValidateModel();

		// With any invalid property the view stays open and Result stays pending.
		if (invalidProperties.Any())
			return;

		await CloseIfNotDirty(() => { result.TrySetResult(Model); }, true, ct);
	}

	private void Close()
	{
		// For analytics tracking
		AnalyticsManager.Add(GetType(), "TransitionDetailsViewClose", nameof(Close)).RunAndForget(false);

		// Close never sets Result itself; if nothing else sets it, Dispose later sets it to null.
		CloseIfNotDirty().RunAndForget(false);
	}

	public sealed class Parameter : ViewModelBackStackParameter
	{
		public TransitionDetailsModel? TransitionDetailsModel { get; set; }
	}
}
