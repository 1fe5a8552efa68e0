/*
 * Runs a contract picker that returns its chosen contract sync ids through Result. Subclasses load
 * the items and push them in with UpdateItemsList. ToggleSelectionCommand flips a model's Selected
 * flag and keeps SelectedContractIds and HasSelectedContract matching it. SelectContractsCommand,
 * which is enabled only while something is selected, closes the picker and keeps the set.
 * CloseCommand clears the set to null before closing. Result completes only in Dispose, with
 * whatever SelectedContractIds holds at that moment.
 */
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using FluentValidation;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Collections;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseContractListViewModel<TParameter> : ViewModelWithBackStack<TParameter, ISet<long>> where TParameter : ViewModelBackStackParameter
{
    /// <summary>
    /// Awaiting callers get the selection only once the view model is disposed.
    /// </summary>
    public override Task<ISet<long>> Result => result.Task;
    protected readonly IDataActionExecutor DataActionExecutor;

    public IObservableList<ContractPickerModel> Contracts => contracts;

    /// <summary>
    /// RunContinuationsAsynchronously keeps awaiting callers from running inline inside Dispose.
    /// </summary>
    private readonly TaskCompletionSource<ISet<long>> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly SourceList<ContractPickerModel> contracts = new();

    protected ISet<long> SelectedContractIds = new HashSet<long>();
    protected List<ContractPickerModel> AllItems = new();

    /// <summary>
    /// Only changes to this value matter; flipping it tells bound UI to refresh.
    /// </summary>
    [Reactive]
    private bool refreshUiToggle;

    [Reactive]
    private bool hasSelectedContract;

    // Public commands
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public ReactiveCommand<Unit, Unit> SelectContractsCommand { get; }
    public ReactiveCommand<ContractPickerModel, Unit> ToggleSelectionCommand { get; }

    protected BaseContractListViewModel(IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor) : base(navigator)
    {
        DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));

        CloseCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoCloseWindowAsync));
        // The select command's availability follows HasSelectedContract and is observed on the
        // main thread.
        SelectContractsCommand = ReactiveCommand.CreateFromTask(DoSelectContractsAsync, this.WhenAnyValue(vm => vm.HasSelectedContract).ObserveOn(RxApp.MainThreadScheduler));
        ToggleSelectionCommand = ReactiveCommand.Create<ContractPickerModel>(DoToggleSelection);
    }

    public override Task Initialize(CancellationToken ct = default)
    {
        return InitializeViewModelAsync(ct);
    }

    protected abstract Task InitializeViewModelAsync(CancellationToken ct);

    public override void Dispose()
    {
        // TrySetResult does not throw if Dispose runs twice. Closing gives null and selecting
        // gives the set.
        result.TrySetResult(SelectedContractIds);
        base.Dispose();
    }

    private async Task DoCloseWindowAsync(CancellationToken ct = default)
    {
        // A null result tells the caller the picker was dismissed without a choice.
        SelectedContractIds = null;
        await Navigator.Close(this, ct: ct);
    }

    private async Task DoSelectContractsAsync(CancellationToken ct = default)
    {
        await Navigator.Close(this, ct: ct);
    }

    private void DoToggleSelection(ContractPickerModel model)
    {
        // A null model changes no selection but still refreshes the selection state and the UI.
        if (model == null)
        {
            UpdateHasSelectedContractAndRefreshUi();
            return;
        }

        // The model's current flag decides add or remove before it is flipped. For example, an
        // unselected model with SyncId 7 adds 7 and becomes selected.
        if (model.Selected)
            SelectedContractIds.Remove(model.SyncId);
        else
            SelectedContractIds.Add(model.SyncId);

        model.Selected = !model.Selected;
        UpdateHasSelectedContractAndRefreshUi();
    }

    /// <summary>
    /// Sets items in list from the given contract picker models.
    /// </summary>
    /// <param name="contractPickerModels"></param>
    protected void UpdateItemsList(IEnumerable<ContractPickerModel> contractPickerModels)
    {
        // Set replaces the whole list content with the given models.
        contracts.Set(contractPickerModels);
        SetNeedsUiRefresh();
    }

    /// <summary>
    /// Updates the <see cref="HasSelectedContract"/> property and the <see cref="RefreshUiToggle"/>
    /// to refresh the UI after the selection has changed.
    /// </summary>
    private void UpdateHasSelectedContractAndRefreshUi()
    {
        // Setting false first makes the generated property raise a change even when the result is
        // true again.
        HasSelectedContract = false;
        HasSelectedContract = SelectedContractIds.Any();

        SetNeedsUiRefresh();
    }

    /// <summary>
    /// Toggles the <see cref="RefreshUiToggle"/> to signal the UI to refresh.
    /// </summary>
    private void SetNeedsUiRefresh()
    {
        RefreshUiToggle = !RefreshUiToggle;
    }
}
