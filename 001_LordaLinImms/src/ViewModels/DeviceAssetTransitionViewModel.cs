/*
 * Drives the screen for moving an asset onto or off a device. SetParameter stores the transition
 * and device ids, and the first OnViewCreated loads a DeviceAssetTransitionModel and opens a form
 * view model that is handed this instance. The Show methods query data, open a single-select item
 * picker through ShowSelectedIdsAsync, and write the choice onto the model's install or uninstall
 * part. Result completes through SetResult, or with null at Dispose, so anyone awaiting it is
 * released.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DeviceAssetTransitionViewModel : FormViewModel<DeviceAssetTransitionViewModel.Parameter>
{
	/// <summary>
	/// Navigation input whose values SetParameter copies into fields before OnViewCreated starts
	/// loading.
	/// </summary>
	public sealed class Parameter : ViewModelBackStackParameter
	{
		public long TransitionId { get; init; }

		public long DeviceId { get; init; }

		public bool SkipDataCreation { get; init; }
	}

	private readonly IDataActionExecutor dataActionExecutor;

	private readonly IHasUserSession hasUserSession;

	private readonly IFileManager fileManager;

	/// <summary>
	/// Completes once, with the model given to SetResult or with null if the view model is disposed
	/// first.
	/// </summary>
	public Task<DeviceAssetTransitionModel?> Result => result.Task;

	public bool SkipDataCreation { get; private set; }

	/// <summary>
	/// Stops the form from being loaded and opened again when the view is created a second time.
	/// </summary>
	private bool initialized;

	/// <summary>
	/// RunContinuationsAsynchronously keeps code awaiting Result from running inline inside
	/// SetResult or Dispose.
	/// </summary>
	private readonly TaskCompletionSource<DeviceAssetTransitionModel?> result = new(TaskCreationOptions.RunContinuationsAsynchronously);

	private long transitionId;

	private long deviceId;

	private DeviceAssetTransitionModel? deviceAssetTransitionModel;

	[Reactive]
	private string? title;

	public DeviceAssetTransitionViewModel(
		IViewModelNavigator navigator,
		IDataActionExecutor dataActionExecutor,
		IHasUserSession hasUserSession,
		IFileManager fileManager,
		IAnalyticsManager analyticsManager,
		IMessagePresenter messagePresenter)
		: base(navigator, analyticsManager, messagePresenter)
	{
		ArgumentNullException.ThrowIfNull(dataActionExecutor, nameof(dataActionExecutor));
		ArgumentNullException.ThrowIfNull(hasUserSession, nameof(hasUserSession));
		ArgumentNullException.ThrowIfNull(fileManager, nameof(fileManager));

		this.dataActionExecutor = dataActionExecutor;
		this.hasUserSession = hasUserSession;
		this.fileManager = fileManager;
	}

	public override void SetParameter(Parameter parameter)
	{
		base.SetParameter(parameter);

		transitionId = parameter.TransitionId;
		deviceId = parameter.DeviceId;
		SkipDataCreation = parameter.SkipDataCreation;
	}

	public Task SetResult(DeviceAssetTransitionModel? model, CancellationToken ct = default)
	{
		// TrySetResult ignores later calls, so only the first result is kept.
		result.TrySetResult(model);
		return Task.CompletedTask;
	}

	public override void Dispose()
	{
		// The model loaded in DoDisplayDeviceAssetTransitionForm is disposed along with this view
		// model.
		deviceAssetTransitionModel?.Dispose();

		// SetResult would throw on an already completed source, for example after SetResult was
		// called, hence the check.
		if (!result.Task.IsCompleted)
		{
			result.SetResult(default);
		}

		base.Dispose();
	}

	protected override Task DoCloseWindow(CancellationToken ct = default)
	{
		// With a back stack, closing goes back one step instead of closing the window.
		if (CanGoBack)
		{
			GoBackCommand.InvokeCommand();
			return Task.CompletedTask;
		}

		return base.DoCloseWindow(ct);
	}

	protected override void OnViewCreated(ViewStateFlags flags)
	{
		base.OnViewCreated(flags);

		if (initialized)
		{
			return;
		}

		// Not awaited; initialized is set as soon as loading starts, so a repeated view creation
		// during the load does not start a second one.
		DoDisplayDeviceAssetTransitionForm().RunAndForget(false);
		initialized = true;
	}

	public async Task ShowConditionCodesAsync(DeviceAssetTransitionModel model, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(model, nameof(model));
		ct.ThrowIfCancellationRequested();

		var conditionCodes = await GetConditionCodesAsync(ct);

		// With no codes, the picker is never opened.
		if (conditionCodes is null || conditionCodes.Count is 0)
		{
			return;
		}

		var items = conditionCodes
			.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name + " (" + it.Title + ")"));

		var selectedEntity = await ShowItemsListAsync(
			title: AppResources.ConditionCodes,
			selectedId: model.SelectedConditionCode?.Id,
			items: items.ToList(),
			entitiesWithId: conditionCodes.ToList<EntityWithId>(),
			noItemsText: AppResources.NoAssetConditionCodesFound,
			ct);

		// A null selection returns here on phones and at the type check below elsewhere, so the
		// model keeps its current code either way.
		if (selectedEntity is null && AppDeviceIdiom.IsPhone)
		{
			return;
		}

		if (selectedEntity is not AssetConditionCode conditionCode)
		{
			return;
		}

		// Only the uninstall side takes a condition code; a null UnInstallModel leaves everything
		// unchanged.
		model.UnInstallModel?.SetConditionCode(conditionCode);
	}

	public async Task ShowAssetsAsync(DeviceAssetTransitionModel model, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(model, nameof(model));
		ct.ThrowIfCancellationRequested();

		if (model.InstallModel is null || model.Device is null)
		{
			return;
		}

		// An asset qualifies only if one of its contracts is among these device contract ids.
		var deviceContractIds = new HashSet<long>(model.Device.Contracts.Select(it => it.ContractId));

		// Selects named, enabled assets that are on no device, share a device contract, are in a
		// state with a CanBeDeployed logical, and belong to a Trackable category. Their condition
		// code must be absent or usable. They are ordered by name and read without tracking.
		var assets = await dataActionExecutor.Run(async (dc, ct2) =>
			await dc.Set<Asset>()
				.Include(it => it.Contracts)
				.Where(it => !string.IsNullOrWhiteSpace(it.Name) &&
					!it.Disabled &&
					it.Devices.Count == 0 &&
					it.Contracts.Any(assetContract => deviceContractIds.Contains(assetContract.ContractId)))
					.Join(
					dc.Set<AssetState>(),
					queryAbleAsset => queryAbleAsset.StateId,
					state => state.Id,
					(asset, state) => new
					{
						Asset = asset,
						State = state,
					})
				.Where(it => it.State.Logicals
					.Any(logical => logical.Kind == InventoryLogicalStateType.CanBeDeployed.GetEnumMemberAttributeValue()))
					.Join(
						dc.Set<AssetModel>(),
						data => data.Asset.ModelId,
						assetModel => assetModel.Id,
						(data, assetModel) => new
						{
							data.Asset,
							data.State,
							Model = assetModel,
						})
				.Join(
					dc.Set<AssetType>(),
					data => data.Model.TypeId,
					assetType => assetType.Id,
					(data, assetType) => new
					{
						data.Asset,
						data.State,
						data.Model,
						Type = assetType,
					})
				.Join(
					dc.Set<AssetCategory>(),
					data => data.Type.CategoryId,
					category => category.Id,
					(data, category) => new
					{
						data.Asset,
						data.State,
						data.Model,
						data.Type,
						Category = category,
					})
				.Where(it =>
					it.Category.Type == AssetClass.Trackable && // type is trackable
					(it.Asset.ConditionCode == null || // no condition code or
						it.Asset.ConditionCode.Usability == AssetConditionUsability.Usable)) // usable
				.OrderBy(it => it.Asset.Name)
				.Select(it => it.Asset)
				.AsNoTracking()
				.ToListAsync(ct2),
			ct
		);

		// Create the picker items after querying, may be large lists
		var pickerItems = assets
			.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
			.ToList();

		var entityWithId = await ShowItemsListAsync(
			title: AppResources.Assets,
			selectedId: model.InstallModel.Asset?.Id,
			items: pickerItems,
			entitiesWithId: assets.ToList<EntityWithId>(),
			noItemsText: AppResources.NoInstallableAssetsFound,
			ct);

		if (entityWithId is null)
		{
			return;
		}

		// The picked asset is reloaded through GetAssetAsync to get its state, transitions and
		// contracts, which the picker query did not load. Anything that is not an Asset throws.
		model.Asset = entityWithId is Asset asset
			? await GetAssetAsync(asset.Id, ct)
			: throw new InvalidOperationException(nameof(entityWithId));

		model.InstallModel.SetAsset(model.Asset);

		// The first transition whose Name contains "Deploy" becomes the install transition;
		// candidates arrive sorted by target Order.
		var deploymentTransition = (await GetTransitionsAsync(entityWithId.Id, null, ct))
			.FirstOrDefault(it => it.Name.Contains("Deploy"));

		if (deploymentTransition is not null)
		{
			model.InstallModel.SetTransition(deploymentTransition);

			// Custom fields are rebuilt for the new asset and transition, then the model is
			// flagged for a UI refresh.
			await dataActionExecutor.Run(async (dc, ct2) =>
			{
				model.InstallModel.CustomFieldsModel = await GetCustomFieldsModelAsync(
					dc,
					model.InstallModel.Asset,
					model.InstallModel.Transition, ct2);
				model.SetNeedsUiRefresh();
			}, ct);
		}
		else
		{
			// Without a deploy transition, the custom fields are cleared so fields from an earlier
			// asset are not shown.
			model.InstallModel.CustomFieldsModel = null;
			model.SetNeedsUiRefresh();
		}
	}

	public async Task ShowAssetTransitionsAsync(DeviceAssetTransitionModel model, bool isInstall = false, CancellationToken ct = default)
	{
		if (model is null)
		{
			throw new ArgumentNullException(nameof(model));
		}

		ct.ThrowIfCancellationRequested();

		// isInstall chooses which side's asset supplies the transitions; with no asset there,
		// nothing happens.
		var assetId = isInstall ? model.InstallModel?.Asset?.Id : model.UnInstallModel?.Asset?.Id;

		if (assetId is null)
		{
			return;
		}

		var assetTransitions = await GetTransitionsAsync(assetId.Value, null, ct);

		if (isInstall)
		{
			// The install side applies the same "Deploy" name rule as ShowAssetsAsync.
			assetTransitions = assetTransitions.Where(it => it.Name.Contains("Deploy")).ToList();
		}

		if (assetTransitions is null || assetTransitions.Count is 0)
		{
			return;
		}

		var items = assetTransitions
			.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, (it.Target?.Name ?? it.Name) + " (" + it.Name + ")"))
			.ToList();

		var entityWithId = await ShowItemsListAsync(
			title: AppResources.AssetTransitions,
			selectedId: model.SelectedTransition?.Id,
			items: items,
			entitiesWithId: assetTransitions.ToList<EntityWithId>(),
			noItemsText: AppResources.NoAssetTransitionsFound,
			ct);

		if (entityWithId is null)
		{
			return;
		}

		if (isInstall)
		{
			// A selection that is not an AssetMachineTransition throws; the chosen transition then
			// drives a reload of that side's custom fields.
			model.InstallModel?.SetTransition(entityWithId as AssetMachineTransition
				?? throw new InvalidOperationException(nameof(entityWithId)));

			await dataActionExecutor.Run(async (dc, ct2) =>
			{
				model.InstallModel.CustomFieldsModel =
					await GetCustomFieldsModelAsync(dc, model.InstallModel.Asset, model.InstallModel.Transition, ct2);
				model.SetNeedsUiRefresh();
			}, ct);
		}
		else
		{
			model.UnInstallModel?.SetTransition(entityWithId as AssetMachineTransition
				?? throw new InvalidOperationException(nameof(entityWithId)));

			await dataActionExecutor.Run(async (dc, ct2) =>
			{
				model.UnInstallModel.CustomFieldsModel =
					await GetCustomFieldsModelAsync(dc, model.UnInstallModel.Asset, model.UnInstallModel.Transition, ct2);
				model.SetNeedsUiRefresh();
			}, ct);
		}
	}

	public async Task ShowWarehouseLocationsAsync(DeviceAssetTransitionModel model, CancellationToken ct = default)
	{
		if (model is null)
		{
			throw new ArgumentNullException(nameof(model));
		}

		ct.ThrowIfCancellationRequested();

		var warehouses = await dataActionExecutor.Run(
			(dc, ct2) => LocationQueries.GetWarehousesAsync(dc, ct2),
			ct
		);

		if (warehouses is null || warehouses.Count is 0)
		{
			return;
		}

		var items = warehouses
			.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name, it.FullPathName.Replace(@"\", "/")))
			.ToList();

		var selectedIds = await ShowSelectedIdsAsync(
			pickerTitle: AppResources.Warehouses,
			selectedId: model.SelectedLocation?.Id,
			items,
			noItemsText: AppResources.NoWarehousesFound,
			ct);

		if (selectedIds is null || selectedIds.Count <= 0)
		{
			return;
		}

		// The picker is single-value, so the first selected id is the chosen warehouse, and it is
		// loaded as a Location.
		var location = await dataActionExecutor.Run(
			(dc, ct2) => dc.Set<Location>()
				.FirstOrDefaultAsync(location => location.Id == selectedIds.First(), ct2),
			ct
		);

		if (location is null)
		{
			return;
		}

		model.UnInstallModel?.SetLocation(location);
	}

	public async Task ShowTargetStateReasonsAsync(DeviceAssetTransitionModel model, CancellationToken ct = default)
	{
		if (model is null)
		{
			throw new ArgumentNullException(nameof(model));
		}

		ct.ThrowIfCancellationRequested();

		// Reasons come from the model itself, so no query is made here.
		if (model.TargetStateReasons is null || !model.TargetStateReasons.Any())
		{
			return;
		}

		var items = model.TargetStateReasons
			.OrderBy(it => it.Name)
			.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
			.ToList();

		var entityWithId = await ShowItemsListAsync(
			title: AppResources.StateReasons,
			selectedId: model.TargetStateReason?.Id,
			items: items,
			entitiesWithId: model.TargetStateReasons.ToList<EntityWithId>(),
			noItemsText: AppResources.NoTargetStateReasonsFound,
			ct);

		if (entityWithId is null)
		{
			return;
		}

		model.TargetStateReason = entityWithId as StateReason
			?? throw new InvalidOperationException(nameof(entityWithId));
	}

	/// <summary>
	/// Opens the picker and maps the selected id back to an entity from entitiesWithId. Returns
	/// null when the picker gives no selection or no entity matches.
	/// </summary>
	private async Task<EntityWithId?> ShowItemsListAsync(
		string title,
		long? selectedId,
		List<ItemPickerListViewModel.PickerItem> items,
		List<EntityWithId> entitiesWithId,
		string noItemsText,
		CancellationToken ct
	)
	{
		ArgumentNullException.ThrowIfNull(title);
		ArgumentNullException.ThrowIfNull(items);
		ArgumentNullException.ThrowIfNull(entitiesWithId);

		var selectedIds = await ShowSelectedIdsAsync(title, selectedId, items, noItemsText, ct);

		if (selectedIds is null)
		{
			return null;
		}

		return entitiesWithId.FirstOrDefault(it => selectedIds.Contains(it.Id));
	}

	private async Task<ISet<long>?> ShowSelectedIdsAsync(
		string pickerTitle,
		long? selectedId,
		List<ItemPickerListViewModel.PickerItem> items,
		string noItemsText,
		CancellationToken ct
	)
	{
		ArgumentNullException.ThrowIfNull(pickerTitle);
		ArgumentNullException.ThrowIfNull(items);

		// Single-value picker with the current id, if any, preselected.
		var parameter = new ItemPickerListViewModel.Parameter
		{
			Title = pickerTitle,
			SelectedIds =
				!selectedId.HasValue ?
					new HashSet<long>() :
					[selectedId.Value],
			Items = items,
			IsSingleValue = true,
			SelectOnClose = true,
			NoItemsText = noItemsText,
		};

		var itemPickerViewModel = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(
			parameter,
			ViewPresenterOptionsProvider.GetOptions("NavigationProxy", duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow)!,
			ct
		);

		// If navigation yields no picker, the result is treated as no selection.
		if (itemPickerViewModel is null)
		{
			return null;
		}

		ISet<long>? selectedIds = null;

		// A cancelled picker result counts as no selection and yields null.
		try
		{
			selectedIds = await itemPickerViewModel.Result;
		}
		catch (OperationCanceledException)
		{
		}

		return selectedIds;
	}

	private async Task DoDisplayDeviceAssetTransitionForm(CancellationToken ct = default)
	{
		// Builds the model from the device and transition ids stored by SetParameter.
		deviceAssetTransitionModel = await dataActionExecutor.Run(new GetDeviceAssetTransitionModelAction(hasUserSession, fileManager)
		{
			HasUserSession = hasUserSession,
			DeviceId = deviceId,
			TransitionId = transitionId,
		}, ct);

		// Without a model there is nothing to edit.
		if (deviceAssetTransitionModel is null)
		{
			// Raised inside the task that OnViewCreated starts without awaiting.
			throw new InvalidOperationException(nameof(deviceAssetTransitionModel));
		}

		Title = deviceAssetTransitionModel.DeviceName;

		await Navigator.Navigate<DeviceAssetTransitionFormViewModel, DeviceAssetTransitionFormViewModel.Parameter>(new()
		{
			Model = deviceAssetTransitionModel,
			DeviceAssetTransitionViewModel = this,
			BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty,
		}, ViewPresenterOptionsProvider.GetOptions(
			duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
	}

	/// <summary>
	/// Before the model exists the form is treated as unmodified.
	/// </summary>
	protected override bool IsFormDirty() => deviceAssetTransitionModel?.IsModified ?? false;
}
