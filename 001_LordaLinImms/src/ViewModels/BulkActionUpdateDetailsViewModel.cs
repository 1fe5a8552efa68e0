/*
 * Edits the details of a bulk action update and hands the result back through the Result task.
 * SetParameter supplies the model and the owning bulk action view model. The user can pick state
 * reasons through an item picker, then save with one of three commands. Each save command
 * sanitizes and validates the model, stores a non-blank comment for later autocomplete and
 * completes Result with the model. Closing is delegated to the bulk action view model, so
 * SetParameter must run before any close.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class BulkActionUpdateDetailsViewModel :
    FormViewModel<BulkActionUpdateDetailsViewModel.Parameter>
{
    /// <summary>
    /// Assigned only in SetParameter; DoCloseWindow dereferences it with the null-forgiving
    /// operator, so closing before SetParameter throws a NullReferenceException.
    /// </summary>
    private BulkActionViewModel? bulkActionViewModel;

    private readonly IAutoCompleteProvider autoCompleteProvider;
    private readonly IHasUserSession hasUserSession;

    [Reactive]
    private BulkActionUpdateDetailsModel model;

    /// <summary>
    /// Reads suggestions under the same session key that SaveAsync writes to, so comments saved
    /// here come back as suggestions on later opens.
    /// </summary>
    public IEnumerable<string> PreviousCommentValues =>
        autoCompleteProvider.GetItems(hasUserSession.GetBulkActionUpdatePreviousCommentsUuid());

    /// <summary>
    /// RunContinuationsAsynchronously keeps code awaiting Result from running inline inside the
    /// TrySetResult call in SaveAsync.
    /// </summary>
    private readonly TaskCompletionSource<BulkActionUpdateDetailsModel> result =
        new TaskCompletionSource<BulkActionUpdateDetailsModel>(TaskCreationOptions.RunContinuationsAsynchronously);
    public Task<BulkActionUpdateDetailsModel> Result => result.Task;

    public ReactiveCommand<long, Unit> ShowStateReasonsCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveOpenFormCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCloseCommand { get; }

    public BulkActionUpdateDetailsViewModel(
        IViewModelNavigator navigator,
        IAnalyticsManager analyticsManager,
        IMessagePresenter messagePresenter,
        IAutoCompleteProvider autoCompleteProvider,
        IHasUserSession hasUserSession)
    : base(
        navigator,
        analyticsManager,
        messagePresenter)
    {
        this.autoCompleteProvider = autoCompleteProvider ?? throw new ArgumentNullException(nameof(autoCompleteProvider));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));

        ShowStateReasonsCommand = LockableReactiveCommand.CreateFromTask<long>(DoShowStateReasonsAsync);
        // All three save commands end in SaveAsync on the same model; SaveCommand leaves
        // Model.TaskResult unchanged, while the other two overwrite it.
        SaveCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoSaveAsync));
        SaveOpenFormCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoSaveOpenFormAsync));
        SaveCloseCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoSaveCloseAsync));
    }

    public sealed class Parameter :
        ViewModelBackStackParameter
    {
        public BulkActionUpdateDetailsModel Model { get; init; }
        public BulkActionViewModel BulkActionViewModel { get; init; }
    }

    public override void SetParameter(
        BulkActionUpdateDetailsViewModel.Parameter parameter)
    {
        base.SetParameter(parameter);

        bulkActionViewModel = parameter.BulkActionViewModel;
        Model = parameter.Model;
    }

    protected override bool IsFormDirty()
    {
        // A missing model, as before SetParameter, counts as not dirty.
        return Model?.IsModified ?? false;
    }

    protected override Task DoCloseWindow(CancellationToken ct = default)
    {
        return bulkActionViewModel!.CloseWindow(ct);
    }

    private async Task DoShowStateReasonsAsync(
        long stateId,
        CancellationToken ct = default)
    {
        await AnalyticsManager.Add(
            GetType(),
            "BulkActionUpdateDetailsViewShowStateReasons",
            $"{nameof(DoShowStateReasonsAsync)}");

        // An unknown state id, or a state with no reasons, yields an empty array, so the method
        // returns without opening the picker.
        var stateReasons = Model.States.FirstOrDefault(it =>
            it.Id == stateId)?.Reasons ?? Array.Empty<StateReason>();

        if (stateReasons.Any())
        {
            var items = stateReasons.OrderBy(it => it.Name)
                .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
                .ToList();

            // The reason already saved for this state is preselected; with none, SelectedIds is an
            // empty list.
            StateReason? stateReason = Model.StateReasons.Items
                .FirstOrDefault(it => it.StateId == stateId)?.StateReason;

            var parameter = new ItemPickerListViewModel.Parameter
            {
                Title = AppResources.StateReasons,
                SelectedIds = stateReason == null ? [] : [stateReason.Id],
                Items = items,
                IsSingleValue = true,
            };

            var viewPresenterOptions = ViewPresenterOptionsProvider.GetOptions(
                AppDeviceIdiom.IsAndroidPhone ? "CenterFrame" : "NavigationProxy");

            var viewModel = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(
                parameter,
                viewPresenterOptions,
                ct);
            // A null view model means no picker was shown, and the stored reasons stay unchanged.
            if (viewModel != null)
            {
                var selectedIds = await viewModel.Result;
                // A null or empty selection leaves the saved reason as it was.
                if (selectedIds != null &&
                    selectedIds.Any())
                {
                    // Only the first selected id is used, and it must match one of this state's
                    // reasons, since First throws when nothing matches.
                    stateReason = stateReasons.First(it => selectedIds.First() == it.Id);
                    if (stateReason == null)
                    {
                        throw new InvalidOperationException(nameof(stateReason));
                    }

                    Model.SaveStateReason(stateId, stateReason);
                }
            }
        }
    }

    private async Task DoSaveAsync(
        CancellationToken ct = default)
    {
        await AnalyticsManager.Add(
            GetType(),
            "BulkActionUpdateDetailsViewSave",
            $"{nameof(DoSaveAsync)}");
        await SaveAsync(
            ct);
    }

    private async Task DoSaveOpenFormAsync(
        CancellationToken ct = default)
    {
        await AnalyticsManager.Add(
            GetType(),
            "BulkActionUpdateDetailsViewSaveOpenForm",
            $"{nameof(DoSaveOpenFormAsync)}");
        // TaskResult is set before SaveAsync runs, so it keeps the new value even when validation
        // fails and nothing is saved.
        Model.TaskResult = BulkActionTaskResult.SaveOpenForm;
        await SaveAsync(
            ct);
    }

    private async Task DoSaveCloseAsync(
        CancellationToken ct = default)
    {
        await AnalyticsManager.Add(
            GetType(),
            "BulkActionUpdateDetailsViewSaveClose",
            $"{nameof(DoSaveCloseAsync)}");
        Model.TaskResult = BulkActionTaskResult.Save;
        await SaveAsync(
            ct);
    }

    private async Task SaveAsync(
        CancellationToken ct = default)
    {
        // Sanitizing first means validation and the stored comment both see the cleaned values.
        Model.Sanitize();

        var errors = await Model.ValidateModelAsync(ct);
        // When validation fails, the UI is refreshed and Result stays incomplete, so the caller
        // keeps waiting while the user corrects the form and saves again.
        if (errors.ToArray().Length > 0)
        {
            Model.SetNeedsUiRefresh();
            return;
        }

        var comment = Model.Description;
        // Null, empty or whitespace-only descriptions are not added to the autocomplete history.
        if (!string.IsNullOrWhiteSpace(comment))
        {
            autoCompleteProvider.AddItemsAndSave(
                hasUserSession.GetBulkActionUpdatePreviousCommentsUuid(),
                [comment]);
        }

        // Only the first successful save completes Result, and the caller receives this same Model
        // instance; a later save returns without effect because TrySetResult returns false.
        result.TrySetResult(Model);
    }
}
