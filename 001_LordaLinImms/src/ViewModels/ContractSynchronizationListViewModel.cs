/*
 * Shows the contracts recorded in the user session's load storage and collects the sync ids the
 * user toggles, handing them back through Result. Initialize loads from ContractLoadStorage when
 * it holds models, otherwise from ProductionCellLoadStorage, and fills the contracts source list
 * sorted by name. Toggling keeps selectedContractIds, each model's Selected flag and
 * SelectButtonEnabled in step. Dispose completes Result with selectedContractIds. CloseCommand
 * sets that field to null first, so closing yields null while the select command yields the chosen
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using static LordaLin.Imms.Utilities.FuncDecorator;

namespace LordaLin.Imms.ViewModels;

public sealed partial class ContractSynchronizationListViewModel
    : ViewModelWithBackStack<ViewModelBackStackParameter, ISet<long>>
{
    /// <summary>
    /// RunContinuationsAsynchronously keeps code that awaits Result from running inline inside the
    /// TrySetResult call in Dispose.
    /// </summary>
    private readonly TaskCompletionSource<ISet<long>> result =
        new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// Exposed read-only through Contracts and replaced wholesale by a single Set call after
    /// loading.
    /// </summary>
    private readonly SourceList<ContractPickerModel> contracts = new();
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IHasUserSession hasUserSession;
    private ISet<long> selectedContractIds = new HashSet<long>();

    public override Task<ISet<long>> Result => result.Task;
    public IObservableList<ContractPickerModel> Contracts => contracts;

    /// <summary>
    /// Ensures the UI will either be updated or checked to see if it needs to be updated.
    /// </summary>
    [Reactive]
    private bool refreshUiToggle;

    /// <summary>
    /// Indicates whether the select button is enabled.
    /// </summary>
    [Reactive]
    private bool selectButtonEnabled;

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public ReactiveCommand<Unit, Unit> SelectContractsCommand { get; }
    public ReactiveCommand<ContractPickerModel, Unit> ToggleSelectionCommand { get; }

    public ContractSynchronizationListViewModel(
        IViewModelNavigator navigator,
        IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession)
        : base(navigator)
    {
        this.dataActionExecutor = dataActionExecutor ??
            throw new ArgumentNullException(nameof(dataActionExecutor));
        this.hasUserSession = hasUserSession ??
            throw new ArgumentNullException(nameof(hasUserSession));

        CloseCommand = ReactiveCommand.CreateFromTask(
            FuncDecorator.SynchronizedTaskNoWait(DoCloseWindowAsync));

        // The select command can run only while SelectButtonEnabled is true, which stays false
        // until the first contract is toggled on.
        SelectContractsCommand = ReactiveCommand.CreateFromTask(
            DoSelectContractsAsync,
            this.WhenAnyValue(vm => vm.SelectButtonEnabled).ObserveOn(RxApp.MainThreadScheduler));

        ToggleSelectionCommand = ReactiveCommand.Create<ContractPickerModel>(DoToggleSelection);
    }

    public override Task Initialize(CancellationToken ct = default)
    {
        return DoLoadContractsAsync(ct);
    }

    public override void Dispose()
    {
        // With TrySetResult, a repeated Dispose leaves Result as it is instead of throwing because
        // the task is already complete.
        result.TrySetResult(selectedContractIds);
        base.Dispose();
    }

    private async Task DoLoadContractsAsync(CancellationToken ct)
    {
        var contractLoadStorage = hasUserSession.UserSession.ContractLoadStorage;
        // Contract storage takes priority. Production-cell storage is consulted only when contract
        // storage is null or has no models, and with neither the list stays empty.
        if (contractLoadStorage?.ContractStoreModels is { Count: not 0 })
        {
            await DoProcessContractLoadStorageAsync(contractLoadStorage, ct);
            return;
        }

        var productionCellLoadStorage = hasUserSession.UserSession.ProductionCellLoadStorage;
        if (productionCellLoadStorage?.Models is { Count: not 0 })
        {
            await DoProcessProductionCellLoadStorageAsync(productionCellLoadStorage, ct);
        }
    }

    private async Task DoProcessContractLoadStorageAsync(
        ContractLoadStorage contractLoadStorage,
        CancellationToken ct)
    {
        // ToDictionary throws on a repeated ContractSyncId. The map only supplies dates, while the
        // contracts to load come from ContractSyncIds.
        var syncIdToSyncDateMap = contractLoadStorage.ContractStoreModels.ToDictionary(
            contractStoreModel => contractStoreModel.ContractSyncId,
            contractStoreModel => contractStoreModel.LastSynchronizationDate);

        await DoLoadAndSetSynchronizedContractsAsync(
            contractLoadStorage.ContractSyncIds,
            syncIdToSyncDateMap,
            ct);
    }

    private async Task DoProcessProductionCellLoadStorageAsync(
        ProductionCellLoadStorage productionCellLoadStorage,
        CancellationToken ct)
    {
        // Keyed the same way as the contract branch, so duplicate ContractSyncId values among
        // these models also throw here.
        var syncIdToSyncDateMap = productionCellLoadStorage.Models.ToDictionary(
            contractStoreModel => contractStoreModel.ContractSyncId,
            contractStoreModel => contractStoreModel.LastSynchronizationDate);

        await DoLoadAndSetSynchronizedContractsAsync(
            productionCellLoadStorage.ContractSyncIds,
            syncIdToSyncDateMap,
            ct);
    }

    private async Task DoLoadAndSetSynchronizedContractsAsync(
        ISet<long> synchronizedContractSyncIds,
        Dictionary<long, DateTime> syncIdToSyncDateMap,
        CancellationToken ct)
    {
        var loadedContracts = await dataActionExecutor.Run(
            (dc, ct2) => dc.GetContractsBySyncIdsWithCustomerAsync(
                synchronizedContractSyncIds,
                ct2),
            ct);

        // A null or empty result returns early and leaves any existing list content in place.
        if (loadedContracts is not { Count: not 0 })
        {
            return;
        }

        // set up and initialize the source list
        contracts.Set(
            loadedContracts
                .Select(contract =>
                {
                    var model = new ContractPickerModel(contract);
                    // Each model's date is looked up by its SyncId, so an id in the set with no
                    // matching store model relies on GetOrDefault for the missing key.
                    model.LastSynchronizedDate = syncIdToSyncDateMap.GetOrDefault(model.SyncId);
                    return model;
                })
                .OrderBy(it => it.Name, StringComparer.OrdinalIgnoreCase)
        );
    }

    private async Task DoCloseWindowAsync(CancellationToken ct = default)
    {
        selectedContractIds = null;
        await DoCloseAsync(ct);
    }

    private async Task DoSelectContractsAsync(CancellationToken ct = default)
    {
        await DoCloseAsync(ct);
    }

    private void DoToggleSelection(ContractPickerModel model)
    {
        // The branch reads the state before flipping it. Toggling A on gives {A} and enables
        // select; toggling it off again gives {} and disables select.
        if (model.Selected)
        {
            selectedContractIds.Remove(model.SyncId);
        }
        else
        {
            selectedContractIds.Add(model.SyncId);
        }

        model.Selected = !model.Selected;
        SelectButtonEnabled = selectedContractIds.Any();
        SetNeedsUiRefresh();
    }

    private Task DoCloseAsync(CancellationToken ct)
    {
        return Navigator.Close(this, ct: ct);
    }

    private void SetNeedsUiRefresh()
    {
        // Flipping rather than assigning true guarantees the value changes on every call, so
        // observers get a notification each time.
        RefreshUiToggle = !RefreshUiToggle;
    }
}
