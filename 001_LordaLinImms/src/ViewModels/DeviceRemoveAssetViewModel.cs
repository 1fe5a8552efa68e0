/*
 * Drives the screen for removing an asset from a device. On first view creation it loads the asset
 * by the id given to SetParameter, wraps it in a DeviceAssetRemoveModel and opens the form view
 * model, handing over itself so the form can call the three picker methods. Each picker method
 * loads its choices, opens a single-select picker with the current value preselected, and writes
 * the picked item into the model only if it changed. Warehouses and transitions are cached for the
 * session. Transitions are limited to those leaving the asset's current state.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DeviceRemoveAssetViewModel(
    IDataActionExecutor dataActionExecutor,
    IViewModelNavigator navigator,
    IAnalyticsManager analyticsManager,
    IMessagePresenter messagePresenter
) : BaseAssetViewModel<DeviceRemoveAssetViewModel.Parameter>(dataActionExecutor, navigator, analyticsManager, messagePresenter)
{
    public DeviceRemoveAssetFormViewModel DeviceRemoveAssetFormViewModel { get; set; } = null!;

    /// <summary>
    /// The source generator turns this field into a Title property that raises change
    /// notifications. It is filled from the model once the asset has loaded.
    /// </summary>
    [Reactive] private string? title;

    /// <summary>
    /// Keeps the asset load from running again when OnViewCreated is called more than once for the
    /// same instance.
    /// </summary>
    private bool initialized;
    private long deviceId;
    private long assetId;
    private long assetStateId;

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);

        if (initialized)
        {
            return;
        }

        // The load runs fire-and-forget and is cancelled through DisposeToken. The flag below is
        // set as soon as the load is scheduled, not when it finishes, so a failed load is not
        // retried on a later view creation.
        DataActionExecutor.Run(async (dc, ct) =>
            {
                await DoShowDeviceAssetRemoveFormAsync(dc, ct);
            }, DisposeToken)
            .RunAndForget();

        initialized = true;
    }

    /// <summary>
    /// Stores the ids in fields. The asset load and the transition query read them later, so they
    /// stay 0 until this has run.
    /// </summary>
    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        deviceId = parameter.DeviceId;
        assetId = parameter.AssetId;
        assetStateId = parameter.AssetStateId;
    }

    protected override bool IsFormDirty()
    {
        // Until the form has set DeviceRemoveAssetFormViewModel (it starts as null!), the form is
        // treated as unmodified.
        return DeviceRemoveAssetFormViewModel?.Model.IsModified ?? false;
    }

    /// <summary>
    /// Lets the user pick a warehouse from a hierarchical location picker restricted to the
    /// warehouse category, then applies the choice to the model.
    /// </summary>
    public async Task ShowWarehousesListAsync(DbContext dc, DeviceAssetRemoveModel model, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(model);
        ct.ThrowIfCancellationRequested();

        var warehouses = await GetWarehouseLocationsAsync(dc, ct);
        if (warehouses.Count <= 0)
        {
            await ShowMessageAsync(AppResources.NoWarehousesFound, ct);
            return;
        }

        var parameter = new ItemHierarchicalPickerListViewModel.Parameter
        {
            Title = AppResources.Warehouses,
            SelectedIds = model.Warehouse == null ? [] : [model.Warehouse.Id],
            IsSingleValue = true,
            Context = new LocationPickerContext { Category = LocationCategory.Warehouse }
        };

        var result = await Navigator.Navigate<LocationPickerViewModel, ItemHierarchicalPickerListViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions("NavigationProxy"), ct);
        // A null result means no picker result was produced, so the model is left untouched.
        if (result is null)
        {
            return;
        }

        HashSet<long>? selectedIds = null;

        // Dismissing the picker surfaces as OperationCanceledException. That leaves selectedIds
        // null, and the method returns without changing the model.
        try
        {
            selectedIds = await result.Result;
        }
        catch (OperationCanceledException)
        {
            // Ignore the exception.
        }

        if (selectedIds is null)
        {
            return;
        }

        // An empty set means the user cleared the selection, so the warehouse is reset.
        if (!selectedIds.Any())
        {
            model.SetWarehouse(null);
        }
        else
        {
            var warehouseId = model.Warehouse?.Id;
            // Only the first id is used because the picker is single-value. An id missing from the
            // cached list yields null and changes nothing. Example: current warehouse 7 and picked
            // {7} gives no call, while picked {9} sets warehouse 9.
            var selectedWarehouse = warehouses.FirstOrDefault(it => it.Id == selectedIds.First());

            if (selectedWarehouse != null && selectedWarehouse.Id != warehouseId)
            {
                model.SetWarehouse(selectedWarehouse);
            }
        }
    }

    /// <summary>
    /// Same flow as the warehouse picker, but items are sorted by transition name and labelled
    /// "Target (Name)".
    /// </summary>
    public async Task ShowTransitionsListAsync(DbContext dc, DeviceAssetRemoveModel model, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(model);
        ct.ThrowIfCancellationRequested();

        var transitions = await GetAvailableTransitionsAsync(dc, ct);
        if (transitions.Count <= 0)
        {
            await ShowMessageAsync(AppResources.NoAssetTransitionsFound, ct);
            return;
        }

        var parameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.AssetTransitions,
            Items = [.. transitions
                .OrderBy(it => it.Name)
                .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, $"{it.Target.Name} ({it.Name})"))],
            SelectedIds = model.Transition == null ? [] : [model.Transition.Id],
            IsSingleValue = true
        };

        var result = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions("NavigationProxy"), ct);
        if (result is null)
        {
            return;
        }

        HashSet<long>? selectedIds = null;

        try
        {
            selectedIds = await result.Result;
        }
        catch (OperationCanceledException)
        {
            // Ignore the exception.
        }

        if (selectedIds is null)
        {
            return;
        }

        if (!selectedIds.Any())
        {
            model.SetTransition(null);
        }
        else
        {
            var transitionId = model.Transition?.Id;
            var selectedTransition = transitions.FirstOrDefault(it => it.Id == selectedIds.First());

            if (selectedTransition != null && selectedTransition.Id != transitionId)
            {
                model.SetTransition(selectedTransition);
            }
        }
    }

    /// <summary>
    /// Same flow again for condition codes, labelled "Name (Title)" and sorted by name.
    /// </summary>
    public async Task ShowAssetConditionCodesListAsync(DbContext dc, DeviceAssetRemoveModel model, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(model);
        ct.ThrowIfCancellationRequested();

        var conditionCodes = await GetDataEntitiesAsync<AssetConditionCode>(dc, ct);
        if (conditionCodes.Count <= 0)
        {
            await ShowMessageAsync(AppResources.NoAssetConditionCodesFound, ct);
            return;
        }

        var parameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.ConditionCodes,
            Items = [.. conditionCodes
                .OrderBy(it => it.Name)
                .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, $"{it.Name} ({it.Title})"))],
            SelectedIds = model.ConditionCode == null ? [] : [model.ConditionCode.Id],
            IsSingleValue = true
        };

        var result = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions("NavigationProxy"), ct);
        if (result is null)
        {
            return;
        }

        HashSet<long>? selectedIds = null;

        try
        {
            selectedIds = await result.Result;
        }
        catch (OperationCanceledException)
        {
            // Ignore the exception.
        }

        if (selectedIds is null)
        {
            return;
        }

        if (!selectedIds.Any())
        {
            model.SetConditionCode(null);
        }
        else
        {
            var conditionCodeId = model.ConditionCode?.Id;
            var selectedConditionCode = conditionCodes.FirstOrDefault(it => it.Id == selectedIds.First());

            if (selectedConditionCode != null && selectedConditionCode.Id != conditionCodeId)
            {
                model.SetConditionCode(selectedConditionCode);
            }
        }
    }

    /// <summary>
    /// Loads the asset and opens the form. If the asset is missing, it shows a message and closes
    /// this view instead.
    /// </summary>
    private async Task DoShowDeviceAssetRemoveFormAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var asset = await AssetQueries.GetAssetAsync(dc, assetId, ct);
        if (asset is null)
        {
            await Navigator.NavigateMessage(AppResources.AssetNotAvailable, ct: ct);
            await Close(ct);
            return;
        }

        var model = new DeviceAssetRemoveModel(asset);
        var parameter = new DeviceRemoveAssetFormViewModel.Parameter
        {
            DeviceId = deviceId,
            Model = model,
            DeviceRemoveAssetViewModel = this,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : []
        };

        // The title is set before navigation so it is already in place when the form opens.
        Title = model.ResolveTitle();

        await Navigator.Navigate<DeviceRemoveAssetFormViewModel, DeviceRemoveAssetFormViewModel.Parameter>(parameter, ct: ct);
    }

    private async Task<List<Location>> GetWarehouseLocationsAsync(DbContext dc, CancellationToken ct)
    {
        // The key holds only the type and method name, so one warehouse list is shared by every
        // instance in the session. The passed context is used only on a cache miss.
        return await SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(typeof(DeviceRemoveAssetViewModel), nameof(GetWarehouseLocationsAsync)), async entry =>
        {
            entry.WithProlongedExpiration();

            return await dc.Set<Location>()
                .Include(it => it.MaterializedPath)
                .AsNoTrackingWithIdentityResolution()
                .Where(it => it.Category == LocationCategory.Warehouse && !string.IsNullOrWhiteSpace(it.Name))
                .ToListAsync(ct);
        });
    }

    private async Task<List<AssetMachineTransition>> GetAvailableTransitionsAsync(DbContext dc, CancellationToken ct)
    {
        // The key includes assetId and assetStateId, so each asset and state pair gets its own
        // cached list.
        return await SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(typeof(DeviceRemoveAssetViewModel), nameof(GetAvailableTransitionsAsync), assetId, assetStateId), async entry =>
        {
            entry.WithProlongedExpiration();

            // Source and Target are loaded with each transition because the picker label reads
            // Target.Name. No tracking plus identity resolution shares one instance per state
            // across transitions.
            var transitions = await dc.Set<Asset>()
                .Include(it => it.Model.Type.Category.Machine.Transitions).ThenInclude(it => it.Source)
                .Include(it => it.Model.Type.Category.Machine.Transitions).ThenInclude(it => it.Target)
                .Where(it => it.Id == assetId)
                .SelectMany(it => it.Model.Type.Category.Machine.Transitions)
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync(ct);

            // ToList materializes the lazy filter before caching. Otherwise the cache would hold
            // an iterator that is re-run on every read.
            return FilterAssetMachineTransitions(transitions, assetStateId).ToList();
        });
    }

    /// <summary>
    /// Yields only AssetMachineTransition items whose SourceId matches the given state; other
    /// transition subtypes are dropped. Example: with state 3, transitions sourced at 3 and 5
    /// reduce to the one at 3, provided it is an AssetMachineTransition.
    /// </summary>
    private static IEnumerable<AssetMachineTransition> FilterAssetMachineTransitions(IEnumerable<MachineTransition> transitions, long sourceStateId)
    {
        foreach (var transition in transitions)
        {
            if (transition.SourceId == sourceStateId && transition is AssetMachineTransition assetMachineTransition)
            {
                yield return assetMachineTransition;
            }
        }
    }

    /// <summary>
    /// Carries the device, asset and current asset state ids into SetParameter, along with the back
    /// stack data from the base type.
    /// </summary>
    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long DeviceId { get; init; }

        public long AssetId { get; init; }

        public long AssetStateId { get; init; }
    }
}
