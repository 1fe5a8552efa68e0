/*
 * Runs the asset create-or-edit flow. SetParameter records an optional asset id, and the first
 * OnViewCreated either loads that asset's edit model or builds a new in-stock one, then opens
 * AssetEditFormViewModel with the model and this instance. Each Show…ListAsync method loads
 * candidate entities and opens an item picker preselected with the model's current value. It
 * writes the chosen entity back into the shared AssetEditModel only when it differs from the
 * current one. Manufacturer and asset model changes also rebuild or drop the custom-fields model,
 * which depends on asset type and status.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using ReactiveUI.SourceGenerators;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;

namespace LordaLin.Imms.ViewModels;

public sealed partial class AssetEditViewModel : BaseAssetViewModel<AssetEditViewModel.Parameter>
{
	/// <summary>
	/// Supplies the session user for permission filtering of contracts and the user id passed when
	/// loading custom fields.
	/// </summary>
	private readonly IHasUserSession hasUserSession;
	private readonly IFileManager fileManager;

	/// <summary>
	/// Set once the load or create work has been scheduled, so a later view creation does not start
	/// it again.
	/// </summary>
	private bool initialized;
	/// <summary>
	/// Null means a new asset is created; SetParameter must set it before OnViewCreated, which
	/// reads it to pick the path.
	/// </summary>
	private long? assetId;
	/// <summary>
	/// Shared with the form view model and mutated by the picker methods; stays null until a load
	/// or create succeeds and is disposed when the window closes.
	/// </summary>
	private AssetEditModel assetEditModel;

	[Reactive]
	private string title;

	/// <summary>
	/// Creating needs the in-stock asset state first: without it the asset cannot get a status, so
	/// the user sees a message and the window closes.
	/// </summary>
	private async Task CreateAssetAsync(CancellationToken ct = default)
	{
		ct.ThrowIfCancellationRequested();

		var status = await DataActionExecutor.Run(new GetInStockAssetStateAction().Execute, ct);
		if (status == null)
		{
			await DoDisplayMessageAndCloseAsync(AppResources.UnableToCreateAsset, ct);
			return;
		}

		assetEditModel = new();
		// Custom fields are built before the status is set, and the restricted-field check below
		// runs on that result.
		assetEditModel.SetCustomFieldsModel();

		// If any custom field is restricted for this user, the asset cannot be created at all, so
		// the flow ends with a message rather than opening the form.
		if (assetEditModel.CustomFieldsModel is { HasRestrictedFields: true })
		{
			await DoDisplayMessageAndCloseAsync(string.Format(AppResources.EntityCannotBeCreated, AppResources.Asset.ToLowerInvariant()), ct);
			return;
		}

		assetEditModel.SetStatus(status);
		Title = assetEditModel.GetFormTitle;

		await Navigator.Navigate<AssetEditFormViewModel, AssetEditFormViewModel.Parameter>(new AssetEditFormViewModel.Parameter
		{
			Model = assetEditModel,
			AssetEditViewModel = this,
			BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
		}, ViewPresenterOptionsProvider.GetOptions(), ct);
	}

	/// <summary>
	/// Waits until the message view returns its result before closing; if the message could not be
	/// shown, the window closes at once.
	/// </summary>
	private async Task DoDisplayMessageAndCloseAsync(string displayMessage, CancellationToken ct)
	{
		var viewModel = await Navigator.NavigateMessage(displayMessage, ct: ct);
		if (viewModel != null)
		{
			await viewModel.Result;
		}
		await DoCloseWindow(ct);
	}

	public AssetEditFormViewModel AssetEditFormViewModel { get; set; }

	public AssetEditViewModel(
		IHasUserSession hasUserSession,
		IDataActionExecutor dataActionExecutor,
		IViewModelNavigator navigator,
		IFileManager fileManager,
		IAnalyticsManager analyticsManager,
		IMessagePresenter messagePresenter,
		IEventBus eventBus)
		: base(dataActionExecutor, navigator, analyticsManager, messagePresenter)
	{
		// The other dependencies go to the base class; these two are kept here for contract
		// filtering and custom-field loading.
		ArgumentNullException.ThrowIfNull(hasUserSession);
		ArgumentNullException.ThrowIfNull(fileManager);

		this.hasUserSession = hasUserSession;
		this.fileManager = fileManager;

		// The memory-log event is posted without being awaited, so construction does not wait on
		// the event bus.
		eventBus.Post(new LogMemoryEvent()).RunAndForget();
	}

	protected override void OnViewCreated(ViewStateFlags flags)
	{
		base.OnViewCreated(flags);
		// The flag is set right after scheduling, not when the work finishes, so re-creating the
		// view during a slow load does not queue a second load or create.
		if (!initialized)
		{
			// Runs through DataActionExecutor to get a DataContext, bound to DisposeToken so the
			// work is cancelled when the view model is disposed; the create path does not use the
			// context.
			DataActionExecutor.Run(async (dc, ct) =>
			{
				if (assetId.HasValue)
				{
					await UpdateAssetAsync(dc, ct);
				}
				else
				{
					await CreateAssetAsync(ct);
				}
			}, DisposeToken).RunAndForget();
			initialized = true;
		}
	}

	public override void SetParameter(Parameter parameter)
	{
		base.SetParameter(parameter);
		assetId = parameter.AssetId;
	}

	protected override Task DoCloseWindow(CancellationToken ct = default)
	{
		// Null-conditional because closing can happen before any model exists, for example when
		// the in-stock state was not found.
		assetEditModel?.Dispose();

		// With a back stack the window navigates back instead of closing; the command is invoked
		// and a completed task is returned without waiting for it.
		if (CanGoBack)
		{
			GoBackCommand.InvokeCommand(Unit.Default);
			return Task.CompletedTask;
		}

		return base.DoCloseWindow(ct);
	}

	protected override bool IsFormDirty()
	{
		// Before a load or create has set the model the form is treated as unmodified.
		return assetEditModel?.IsModified ?? false;
	}

	public async Task ShowManufacturersListAsync(DataContext dc, AssetEditModel model, CancellationToken ct)
	{
		ArgumentNullException.ThrowIfNull(dc);
		ArgumentNullException.ThrowIfNull(model);
		ct.ThrowIfCancellationRequested();

		// The Manufacturer role also requires that the organization owns at least one asset model,
		// so only organizations with models appear.
		var manufacturers = await GetManufacturersAsync(dc, OrganizationRoleEnum.Manufacturer, ct);
		if (manufacturers.Count == 0)
		{
			await ShowMessageAsync(AppResources.NoAssetManufacturersFound, ct);
			return;
		}

		var items = manufacturers
			.OrderBy(it => it.Name)
			.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
			.ToList();

		var parameter = new ItemPickerListViewModel.Parameter { Title = AppResources.Manufacturer,
			SelectedIds = model.Manufacturer == null ? new() : new HashSet<long> { model.Manufacturer.Id },
			Items = items,
			IsSingleValue = true
		};

		var viewModel = await Navigator.Navigate<ItemPickerListViewModel, ItemPickerListViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions("NavigationProxy"), ct);
		// This picker alone reports and logs a failed navigation; the other pickers just return.
		if (viewModel == null)
		{
			MessagePresenter.Present(AppResources.UnknownErrorOccurredPleaseTryAgain, ct: ct).RunAndForget();
			Logger.LogError("{ViewModel} == null", nameof(viewModel));
			return;
		}

		// A cancelled picker leaves selectedIds null and is handled like a dismissed picker: the
		// model is not touched.
		ISet<long> selectedIds = null;
		try
		{
			selectedIds = await viewModel.Result;
		}
		catch (OperationCanceledException)
		{
		}

		if (selectedIds == null)
		{
			return;
		}

		// An empty selection clears the manufacturer and drops the custom fields along with it.
		if (!selectedIds.Any())
		{
			model.RemoveCustomFieldsModel();
			model.SetManufacturer(null);
			return;
		}

		var originalId = model.Manufacturer?.Id;
		// The picker is single-value, so only the first id is used, and it is matched against the
		// list already loaded.
		var manufacturer = manufacturers.FirstOrDefault(it => it.Id == selectedIds.First());
		// Re-choosing the current manufacturer returns early, so custom fields are not reloaded
		// needlessly.
		if (manufacturer == null || manufacturer.Id == originalId)
		{
			return;
		}

		model.SetManufacturer(manufacturer);
		// Custom fields depend on asset type and status. With an asset model of type 5 and status
		// 2 they are reloaded for (5, 2); if either is missing, they are removed.
		if (model.AssetModel?.TypeId != null && model.Status != null)
		{
			model.CustomFieldsAllContractsModel = await
				GetCustomFieldsModelAsync(dc, model.AssetModel.TypeId.Value, model.Status.Id, ct);
			model.SetCustomFieldsModel();
		}
		else
		{
			model.RemoveCustomFieldsModel();
		}
	}

	public async Task ShowAssetModelsListAsync(DataContext dc, AssetEditModel model, CancellationToken ct)
	{
		ArgumentNullException.ThrowIfNull(dc);
		ArgumentNullException.ThrowIfNull(model);
		ct.ThrowIfCancellationRequested();

		// Models are limited to the chosen manufacturer; with no manufacturer set, every named
		// asset model is listed.
		var assetModels = await GetAssetModelsAsync(dc, model.Manufacturer, ct);
		if (assetModels.Count == 0)
		{
			await ShowMessageAsync(AppResources.NoAssetModelsFound, ct);
			return;
		}

		var items = assetModels
			.OrderBy(it => it.Name)
			.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
			.ToList();

		var parameter = new ItemPickerListViewModel.Parameter { Title = AppResources.Model,
			SelectedIds = model.AssetModel == null ? new() : new HashSet<long> { model.AssetModel.Id },
			Items = items,
			IsSingleValue = true
		};

		var viewModel = await Navigator.Navigate<ItemPickerListViewModel, ItemPickerListViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions("NavigationProxy"), ct);
		if (viewModel == null)
		{
			return;
		}

		ISet<long> selectedIds = null;
		try
		{
			selectedIds = await viewModel.Result;
		}
		catch (OperationCanceledException)
		{
		}

		if (selectedIds == null)
		{
			return;
		}

		if (!selectedIds.Any())
		{
			model.RemoveCustomFieldsModel();
			model.SetAssetModel(null);
			return;
		}

		var originalId = model.AssetModel?.Id;
		var assetModel = assetModels.FirstOrDefault(it => it.Id == selectedIds.First());
		if (assetModel == null || assetModel.Id == originalId)
		{
			return;
		}

		model.SetAssetModel(assetModel);
		// Besides custom fields, the asset class is refreshed from the new model's type, again
		// only when both status and type are known.
		if (model.Status != null && assetModel.TypeId != null)
		{
			model.AssetClass = await GetAssetClassAsync(dc, assetModel.TypeId.Value, ct);
			model.CustomFieldsAllContractsModel = await GetCustomFieldsModelAsync(dc, assetModel.TypeId.Value, model.Status.Id, ct);
			model.SetCustomFieldsModel();
		}
		else
		{
			model.RemoveCustomFieldsModel();
		}
	}

	public async Task ShowOwnersListAsync(DbContext dc, AssetEditModel model, CancellationToken ct)
	{
		ArgumentNullException.ThrowIfNull(dc);
		ArgumentNullException.ThrowIfNull(model);
		ct.ThrowIfCancellationRequested();

		// Owners reuse the organization query with the Customer role; the asset-model condition
		// applies only to manufacturers, so every named customer is listed.
		var owners = await GetManufacturersAsync(dc, OrganizationRoleEnum.Customer, ct);
		if (owners.Count == 0)
		{
			await ShowMessageAsync(AppResources.NoAssetOwnersFound, ct);
			return;
		}

		var items = owners
			.OrderBy(it => it.Name)
			.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
			.ToList();

		var parameter = new ItemPickerListViewModel.Parameter
		{
			Title = AppResources.Owners,
			SelectedIds = model.Owner == null ? new() : new HashSet<long> { model.Owner.Id },
			Items = items,
			IsSingleValue = true
		};

		var viewModel = await Navigator.Navigate<ItemPickerListViewModel, ItemPickerListViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions("NavigationProxy"), ct);
		if (viewModel == null)
		{
			return;
		}

		ISet<long> selectedIds = null;
		try
		{
			selectedIds = await viewModel.Result;
		}
		catch (OperationCanceledException)
		{
		}

		if (selectedIds == null)
		{
			return;
		}

		if (!selectedIds.Any())
		{
			model.SetOwner(null);
			return;
		}

		var originalId = model.Owner?.Id;
		var owner = owners.FirstOrDefault(it => it.Id == selectedIds.First());
		if (owner == null || owner.Id == originalId)
		{
			return;
		}

		model.SetOwner(owner);
	}

	public async Task ShowContractsListAsync(DbContext dc, AssetEditModel model, CancellationToken ct)
	{
		ArgumentNullException.ThrowIfNull(dc);
		ArgumentNullException.ThrowIfNull(model);

		var contracts = await GetAvailableContractsAsync(dc, ct);
		if (contracts.Count == 0)
		{
			await ShowMessageAsync(AppResources.NoAvailableContractsFound, ct);
			return;
		}

		// Ids currently on the model, or an empty set when the model has no contracts; they also
		// preselect the picker.
		var modelContractIds = model.Contracts?.GetIds().ToHashSet() ?? [];
		// Assigned contracts for which the user cannot create assets never appear in the picker,
		// so they are fetched here to be kept whatever the user picks.
		var nonAvailableAssignedContracts = await DoGetNotAvailableContractsToUserAsync(dc, modelContractIds, ct);

		var items = contracts
			.OrderBy(it => it.Name)
			.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
			.ToList();

		var parameter = new ItemPickerListViewModel.Parameter
		{
			Title = AppResources.Contracts,
			SelectedIds = modelContractIds,
			Items = items
		};

		var viewModel = await Navigator.Navigate<ItemPickerListViewModel, ItemPickerListViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions("NavigationProxy"), ct);
		if (viewModel == null)
		{
			return;
		}

		ISet<long> selectedIds = null;
		try
		{
			selectedIds = await viewModel.Result;
		}
		catch (OperationCanceledException)
		{
		}

		if (selectedIds == null)
		{
			return;
		}

		if (!selectedIds.Any())
		{
			// Clearing the picker keeps only the contracts the user could not see, or sets null
			// when there are none.
			model.SetContracts(nonAvailableAssignedContracts.Count != 0 ? nonAvailableAssignedContracts : null);
		}
		else
		{
			// Include non-available assigned contracts in the set to preserve them
			var set = contracts.Where(it => selectedIds.Contains(it.Id)).ToHashSet();
			if (nonAvailableAssignedContracts.Count != 0)
			{
				set.UnionWith(nonAvailableAssignedContracts);
			}

			// The returned ids are compared with the model's original ids; when they match, the
			// model is left untouched.
			if (!selectedIds.SetEquals(modelContractIds))
			{
				model.SetContracts(set);
			}
		}
	}

	public async Task ShowLocationsListAsync(DataContext dc, AssetEditModel model, CancellationToken ct)
	{
		ArgumentNullException.ThrowIfNull(dc);
		ArgumentNullException.ThrowIfNull(model);
		ct.ThrowIfCancellationRequested();

		var locations = await LocationQueries.GetWarehousesAsync(dc, ct);
		if (locations.Count == 0)
		{
			await ShowMessageAsync(AppResources.NoWarehousesFound, ct);
			return;
		}

		// Warehouses keep the query's order, and each full path is shown with forward slashes,
		// e.g. "A\B" becomes "A/B".
		var items = locations
			.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name, it.FullPathName.Replace("\\", "/")))
			.ToList();

		var parameter = new ItemPickerListViewModel.Parameter { Title = AppResources.Warehouses,
			NoItemsText = AppResources.NoWarehousesFound,
			SelectedIds = model.Location == null ? new() : new HashSet<long> { model.Location.Id },
			Items = items,
			IsSingleValue = true,
			SelectOnClose = true
		};

		var viewModel = await Navigator.Navigate<ItemPickerListViewModel, ItemPickerListViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions("NavigationProxy"), ct);
		if (viewModel == null)
		{
			return;
		}

		ISet<long> selectedIds = null;
		try
		{
			selectedIds = await viewModel.Result;
		}
		catch (OperationCanceledException)
		{
		}

		if (selectedIds == null)
		{
			return;
		}

		if (!selectedIds.Any())
		{
			model.SetLocation(null);
		}
		else
		{
			var originalId = model.Location?.Id;
			// The chosen location is read from the database by id instead of taken from the
			// warehouse list loaded above.
			var location = await dc.Set<Location>().FirstOrDefaultAsync(location => location.Id == selectedIds.First(), ct);
			if (location != null && location.Id != originalId)
			{
				model.SetLocation(location);
			}
		}
	}

	public async Task ShowAssetConditionCodesListAsync(DbContext dc, AssetEditModel model, CancellationToken ct)
	{
		ArgumentNullException.ThrowIfNull(dc);
		ArgumentNullException.ThrowIfNull(model);
		ct.ThrowIfCancellationRequested();

		var codes = await GetDataEntitiesAsync<AssetConditionCode>(dc, ct);
		if (codes.Count == 0)
		{
			await ShowMessageAsync(AppResources.NoAssetConditionCodesFound, ct);
			return;
		}

		var items = codes
			.OrderBy(it => it.Name)
			.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name + " (" + it.Title + ')'))
			.ToList();

		var parameter = new ItemPickerListViewModel.Parameter { Title = AppResources.ConditionCodes,
			SelectedIds = model.ConditionCode == null ? new() : new HashSet<long> { model.ConditionCode.Id },
			Items = items,
			IsSingleValue = true
		};

		var viewModel = await Navigator.Navigate<ItemPickerListViewModel, ItemPickerListViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions("NavigationProxy"), ct);
		if (viewModel == null)
		{
			return;
		}

		ISet<long> selectedIds = null;
		try
		{
			selectedIds = await viewModel.Result;
		}
		catch (OperationCanceledException)
		{
		}

		if (selectedIds == null)
		{
			return;
		}

		if (!selectedIds.Any())
		{
			model.SetConditionCode(null);
		}
		else
		{
			var originalId = model.ConditionCode?.Id;
			var code = codes.FirstOrDefault(it => it.Id == selectedIds.First());
			if (code != null && code.Id != originalId)
			{
				model.SetConditionCode(code);
			}
		}
	}

	public async Task ShowAssignedToListAsync(DbContext dc, AssetEditModel model, CancellationToken ct)
	{
		ArgumentNullException.ThrowIfNull(dc);
		ArgumentNullException.ThrowIfNull(model);
		ct.ThrowIfCancellationRequested();

		// Users come from the session cache; the filter below keeps only those who can update an
		// asset under the model's current contracts.
		var users = await GetUsersAsync(dc, ct);

		var items = users
			.Where(it => it.CanUpdateAsset(model.Contracts.Select(contract => contract.Id)))
			.OrderBy(it => it.FullName)
			.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.FullName))
			.ToList();

		var parameter = new ItemPickerListViewModel.Parameter
		{
			Title = AppResources.AssignedTo,
			SelectedIds = model.AssignedTo == null ? new() : new HashSet<long> { model.AssignedTo.Id },
			Items = items,
			IsSingleValue = true
		};

		// Uses the recent-user picker instead of the plain item picker, with the same parameter
		// type.
		var viewModel = await Navigator.Navigate<RecentUserPickerViewModel, ItemPickerListViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions("NavigationProxy"), ct);
		if (viewModel == null)
		{
			return;
		}

		ISet<long> selectedIds = null;
		try
		{
			selectedIds = await viewModel.Result;
		}
		catch (OperationCanceledException)
		{
		}

		if (selectedIds == null)
		{
			return;
		}

		if (!selectedIds.Any())
		{
			model.SetAssignedTo(null);
		}
		else
		{
			var originalId = model.AssignedTo?.Id;
			var user = users.FirstOrDefault(it => it.Id == selectedIds.First());
			if (user != null && user.Id != originalId)
			{
				model.SetAssignedTo(user);
			}
		}
	}

	public async Task<List<Contract>> GetAvailableContractsAsync(DbContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		// A session user is required; if none is found, an InvalidOperationException is thrown.
		var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct);
		var sessionUser = user ?? throw new InvalidOperationException(nameof(user));

		// Visible contracts are read without caching and kept only where the user may create
		// assets.
		return GetFilteredContracts(await ContractQueries.GetVisibleContractsWithoutCacheAsync(dc, ct), sessionUser, true).ToList();
	}

	/// <summary>
	/// The flag picks the side: true keeps contracts the user can create assets for, false keeps
	/// the rest. Filtering is lazy until the caller enumerates it.
	/// </summary>
	private static IEnumerable<Contract> GetFilteredContracts(IEnumerable<Contract> contracts, User user, bool canCreateForContract)
	{
		foreach (var contract in contracts)
		{
			if (user.CanCreateAsset(contract.Id) == canCreateForContract)
			{
				yield return contract;
			}
		}
	}

	/// <summary>
	/// Loads the contracts with the given ids and keeps those the session user cannot create assets
	/// for.
	/// </summary>
	private async Task<List<Contract>> DoGetNotAvailableContractsToUserAsync(DbContext dc, ICollection<long> assignedContractIds, CancellationToken ct)
	{
		var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct);
		var sessionUser = user ?? throw new InvalidOperationException(nameof(user));

		return GetFilteredContracts(
			await ContractQueries.GetContractsByIdsAsync(dc, assignedContractIds, ct), sessionUser, false)
			.ToList();
	}

	private Task<List<User>> GetUsersAsync(DbContext dc, CancellationToken ct)
	{
		// One cache entry serves every call. The token of the call that builds the entry is the
		// one the query uses.
		return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(typeof(AssetEditViewModel), nameof(GetUsersAsync), string.Empty), entry =>
		{
			entry.WithProlongedExpiration();
			// Only enabled users are kept, with permission data loaded so CanUpdateAsset can be
			// checked later, and sorted by full name.
			return dc.Set<User>().GetUserPermissions()
				.Where(it => (it.Status != null) && (it.Status == UserStatus.Enabled))
				.OrderBy(it => it.FullName)
				.AsNoTrackingWithIdentityResolution()
				.ToListAsync(ct);
		});
	}

	private Task<List<Organization>> GetManufacturersAsync(DbContext dc, OrganizationRoleEnum organizationRole, CancellationToken ct)
	{
		// The role is part of the cache key, so manufacturer and customer lists are cached
		// separately.
		return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(typeof(AssetEditViewModel), nameof(GetManufacturersAsync), organizationRole.ToString()), entry =>
		{
			entry.WithProlongedExpiration();
			return dc.Set<Organization>()
				.Where(it => !string.IsNullOrWhiteSpace(it.Name) && it.Roles.Any(r => r.Role == organizationRole) && (organizationRole != OrganizationRoleEnum.Manufacturer || it.AssetModels.Count != 0))
				.AsNoTrackingWithIdentityResolution()
				.OrderBy(it => it.Name)
				.ToListAsync(ct);
		});
	}

	private static Task<List<AssetModel>> GetAssetModelsAsync(DataContext dc, Organization manufacturer, CancellationToken ct)
	{
		// Not cached; each call queries again and includes each model's manufacturer.
		return dc.Set<AssetModel>()
			.Include(it => it.Manufacturer)
			.Where(it => !string.IsNullOrWhiteSpace(it.Name) && (manufacturer == null || it.ManufacturerId == manufacturer.Id))
			.AsNoTrackingWithIdentityResolution()
			.ToListAsync(ct);
	}

	private Task<EntityCustomFieldsModel> GetCustomFieldsModelAsync(DataContext dc, long typeId, long stateId, CancellationToken ct)
	{
		// Custom fields are requested for a new asset of the given type in the given state.
		var action = new GetEntityCustomFieldsAction<NewAssetCustomFieldsEntity>
		{
			Entity = new NewAssetCustomFieldsEntity(typeId, stateId),
			UserSyncId = hasUserSession.UserSession.UserId,
			FileManager = fileManager
		};
		return action.Execute(dc, ct);
	}

	private static Task<AssetClass?> GetAssetClassAsync(DataContext dc, long typeId, CancellationToken ct)
	{
		// The asset class comes from the category of the type; the result is null when no type has
		// that id.
		return dc.Set<AssetType>().Where(it => it.Id == typeId)
			.Join(dc.Set<AssetCategory>(), type => type.CategoryId, category => category.Id, (type, category) => category.Type)
			.FirstOrDefaultAsync(ct);
	}

	private async Task UpdateAssetAsync(DataContext dc, CancellationToken ct = default)
	{
		// Only the edit path may call this; without an id an InvalidOperationException is thrown.
		if (!assetId.HasValue)
		{
			throw new InvalidOperationException(nameof(assetId));
		}

		ct.ThrowIfCancellationRequested();

		var action = new GetAssetEditModelAction(assetId.Value, hasUserSession, fileManager);
		assetEditModel = await action.Execute(dc, ct);
		// When the asset cannot be loaded, a message is shown and the view model closes without
		// opening the form.
		if (assetEditModel == null)
		{
			await Navigator.NavigateMessage(AppResources.AssetNotAvailable,
				options: ViewPresenterOptionsProvider.GetOptions(), ct: ct);
			await Close(ct);
			return;
		}

		Title = assetEditModel.GetFormTitle;
		await Navigator.Navigate<AssetEditFormViewModel, AssetEditFormViewModel.Parameter>(new AssetEditFormViewModel.Parameter
		{
			Model = assetEditModel,
			AssetEditViewModel = this,
			BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
		}, ViewPresenterOptionsProvider.GetOptions(), ct);
	}

	/// <summary>
	/// Carries the optional asset id: set means edit that asset, null means create a new one.
	/// </summary>
	public sealed class Parameter : ViewModelBackStackParameter
	{
		public long? AssetId { get; init; }
	}
}
