/*
 * Opens a form for attaching an asset to a device the first time its view is created, and serves
 * that form two single-choice pickers: one for assets and one for the asset's state transitions.
 * The device id arrives through SetParameter, and both the form launch and the asset query read
 * it, so SetParameter needs to run first. Both pickers write their choice into the shared
 * DeviceAssetSelectModel. The asset list is cached per device for the session, while transitions
 * are queried again on each call.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DeviceSelectAssetViewModel : BaseAssetViewModel<DeviceSelectAssetViewModel.Parameter>
{
    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long DeviceId { get; init; }
    }

    /// <summary>
    /// Guards OnViewCreated, which can run more than once for the same instance, so that the form
    /// is opened only once.
    /// </summary>
    private bool initialized;
    private long deviceId;

    [Reactive]
    private string title;

    public DeviceSelectAssetViewModel(IDataActionExecutor dataActionExecutor, IViewModelNavigator navigator, IAnalyticsManager analyticsManager, IMessagePresenter messagePresenter)
        : base(dataActionExecutor, navigator, analyticsManager, messagePresenter)
    {
    }

    public DeviceSelectAssetFormViewModel DeviceSelectAssetFormViewModel { get; set; }

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);

        if (initialized)
        {
            return;
        }

        // Not awaited, so initialized is set at once. DisposeToken cancels the navigation if this
        // view model is disposed.
        DoShowDeviceAssetSelectFormAsync(DisposeToken).RunAndForget();

        initialized = true;
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        deviceId = parameter.DeviceId;
    }

    /// <summary>
    /// Reads the modified flag of the form's model through DeviceSelectAssetFormViewModel, which is
    /// assigned from outside this class.
    /// </summary>
    protected override bool IsFormDirty() => DeviceSelectAssetFormViewModel.Model.IsModified;

    public async Task ShowAvailableSelectableAssetsAsync(DbContext dc, DeviceAssetSelectModel model, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(model);
        ct.ThrowIfCancellationRequested();


        // Comes from the session cache keyed by device id, so a later call for the same device
        // reuses the first query's entities.
        var selectableAssets = await GetSelectableAssetsAsync(dc, ct);

        if (selectableAssets.Count == 0)
        {
            await ShowMessageAsync(AppResources.NoAssetsFound, ct);
            return;
        }

        var assetItems = selectableAssets.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name)).ToList();

        // The current asset is preselected when there is one; otherwise the picker opens with
        // nothing selected.
        var itemPickerParameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.SelectableAssets,
            SelectedIds = model.Asset == null ? [] : [model.Asset.Id],
            Items = assetItems,
            IsSingleValue = true
        };

        var itemPickerResult = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(itemPickerParameter, ViewPresenterOptionsProvider.GetOptions("NavigationProxy"), ct);
        // A null result leaves the model unchanged, unlike an empty selection below.
        if (itemPickerResult is null)
        {
            return;
        }

        var selectedIds = await itemPickerResult.Result;

        // Clearing the selection in the picker removes the asset from the model.
        if (selectedIds is null || !selectedIds.Any())
        {
            model.SetAsset(null);
        }
        else
        {
            var selectedId = model.Asset?.Id;
            // Only the first id counts, since the picker is single-value. Ids not in the cached
            // list are ignored, and picking the current asset again changes nothing. For example,
            // with asset 5 set, picking 5 does nothing, while picking 7 sets asset 7 and then
            // looks up its transitions.
            var selectedAsset = selectableAssets.FirstOrDefault(it => it.Id == selectedIds.First());
            if (selectedAsset != null && selectedAsset.Id != selectedId)
            {
                model.SetAsset(selectedAsset);
                var availableTransitions = await GetAvailableTransitionsAsync(dc, model.Asset?.StateId, ct);
                // The transition is filled in only when there is no choice to make. With zero or
                // several candidates it is left as it was.
                if (availableTransitions.Count == 1)
                {
                    model.SetTransition(availableTransitions.First());
                }
            }
        }
    }

    public async Task ShowTransitionsListAsync(DbContext dc, DeviceAssetSelectModel model, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(model);
        ct.ThrowIfCancellationRequested();

        if (model.Asset == null)
        {
            await ShowMessageAsync(AppResources.NoAssetSelectedPleaseSelectAnAsset, ct);
            return;
        }

        // Queried fresh from the asset's current state rather than cached.
        var transitions = await GetAvailableTransitionsAsync(dc, model.Asset.StateId, ct);

        if (transitions.Count == 0)
        {
            await ShowMessageAsync(AppResources.NoAssetTransitionsFound, ct);
            return;
        }

        // Sorted by transition name. Each label shows the target state's name first, then the
        // transition name in parentheses.
        var transitionItems = transitions.OrderBy(it => it.Name).Select(it => new ItemPickerListViewModel.PickerItem(it.Id, $"{it.Target.Name} ({it.Name})")).ToList();

        var itemPickerParameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.AssetTransitions,
            SelectedIds = model.Transition == null ? [] : [model.Transition.Id],
            Items = transitionItems,
            IsSingleValue = true
        };

        var itemPickerResult = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(itemPickerParameter, ViewPresenterOptionsProvider.GetOptions("NavigationProxy"), ct);
        if (itemPickerResult is null)
        {
            return;
        }

        var selectedIds = await itemPickerResult.Result;

        // Mirrors the asset picker: an empty result clears the transition, while a null result
        // from navigation returns early above.
        if (selectedIds is null || !selectedIds.Any())
        {
            model.SetTransition(null);
        }
        else
        {
            var selectedId = model.Transition?.Id;
            var transition = transitions.FirstOrDefault(it => it.Id == selectedIds.First());
            if (transition != null && transition.Id != selectedId)
            {
                model.SetTransition(transition);
            }
        }
    }

    private async Task DoShowDeviceAssetSelectFormAsync(CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var model = new DeviceAssetSelectModel();

        var parameter = new DeviceSelectAssetFormViewModel.Parameter
        {
            DeviceId = deviceId,
            Model = model,
            DeviceSelectAssetViewModel = this,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
        };

        Title = AppResources.SelectAsset;

        await Navigator.Navigate<DeviceSelectAssetFormViewModel, DeviceSelectAssetFormViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions(), ct);
    }

    private Task<List<Asset>> GetSelectableAssetsAsync(DbContext dc, CancellationToken ct)
    {
        // The device id is part of the key, so each device gets its own cached list.
        return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(typeof(DeviceSelectAssetViewModel), nameof(GetSelectableAssetsAsync), deviceId), async entry =>
        {
            // Assets are offered under the device's contracts, as the asset transition does.
            var deviceContractIds = await dc.Set<DeviceContract>()
                .Where(it => it.DeviceId == deviceId)
                .Select(it => it.ContractId)
                .ToHashSetAsync(ct);
            // Logical kinds are stored as the enum member's attribute string, so comparisons use
            // that string rather than the enum value.
            var canBeDeployed = InventoryLogicalStateType.CanBeDeployed.GetEnumMemberAttributeValue();

            // An asset is offered only when it is enabled, on no device, under one of the
            // device's contracts, and in a state that can be deployed.
            var query = from it in dc.Set<Asset>()
                        where !it.Disabled
                              && it.Devices.Count == 0
                              && it.Contracts.Any(assetContract => deviceContractIds.Contains(assetContract.ContractId))
                              && it.State != null
                              && it.State.Logicals.Any(logical => logical.Kind == canBeDeployed)
                        select it;

            // The state is loaded eagerly, so the cached entities can still be read after this
            // context is gone.
            return await query.Include(it => it.State).ToListAsync(ct);
        })!;
    }

    private static async Task<List<AssetMachineTransition>> GetAvailableTransitionsAsync(DbContext dc, long? assetStateId, CancellationToken ct)
    {
        // Valid targets are states marked with the default installation kind. If no state carries
        // that kind, the filter below is dropped and every transition from the source state
        // qualifies.
        var validAssetStateIds = await dc.Set<InventoryLogicalState>().Where(it => it.Kind == InventoryLogicalStateType.DefaultInstallationState.GetEnumMemberAttributeValue() && it.StateId.HasValue).Select(it => it.StateId!.Value).ToListAsync(ct);
        // A null assetStateId matches nothing, so the result is empty. Target is included because
        // the transition picker builds its labels from Target.Name.
        return await dc.Set<AssetMachineTransition>().Include(it => it.Target).Where(it => it.SourceId.HasValue && assetStateId.HasValue && it.SourceId.Value == assetStateId.Value && (validAssetStateIds.Count == 0 || validAssetStateIds.Contains(it.TargetId!.Value))).ToListAsync(ct);
    }
}
