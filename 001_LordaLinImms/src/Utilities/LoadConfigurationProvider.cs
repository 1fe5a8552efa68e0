/*
 * Builds the DataLoadConfiguration that tells the data loader which contracts to load, both for
 * the first load and for later syncs. Each public entry point follows the same steps. It loads the
 * session user with their permissions and returns at once for ByAssignment loading. It then checks
 * contract read rights through a ContractReadScope. Finally it chooses contract sync ids in one of
 * three ways: automatically when only one fits, from selections stored in the session, or from a
 * page the user picks on. A null result tells the caller to stop: the user is missing, has no
 * access, or picked nothing.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using System.Collections.Immutable;
using System.Linq.Expressions;

namespace LordaLin.Imms.Utilities;

public static class LoadConfigurationProvider
{
	/// <summary>
	/// Returns null when the user is not found, when no visible contract is readable (after showing
	/// a message), or when the picker yields nothing. If readable contracts are A (SyncId 5) and B
	/// (no SyncId), only A is syncable, so {5} is loaded and no picker is shown.
	/// </summary>
	public static async Task<DataLoadConfiguration?> GetInitialLoadConfigurationAsync(
		IViewModelNavigator navigator,
		IDataActionExecutor dataActionExecutor,
		IHasUserSession hasUserSession,
		IViewModelWithBackStack viewModelWithBackStack,
		CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(navigator);
		ArgumentNullException.ThrowIfNull(dataActionExecutor);
		ArgumentNullException.ThrowIfNull(hasUserSession);
		ArgumentNullException.ThrowIfNull(viewModelWithBackStack);

		var user = await DoGetUserAsync(dataActionExecutor, hasUserSession, ct);
		if (user is null)
		{
			return null;
		}

		// ByAssignment needs no contract selection, so its configuration gets empty contract sets.
		var dataLoaderType = hasUserSession.UserSession.DataLoaderType;

		if (dataLoaderType == DataLoader.DataLoaderType.ByAssignment)
		{
			return DoGenerateLoadConfiguration(dataLoaderType, user, hasUserSession);
		}

		// CanRead is plain C# over the user's permissions, so all visible contracts are fetched
		// first and filtered in memory.
		var contractReadScope = new ContractReadScope(user);
		var visibleContracts = (await GetVisibleContractRecordsAsync(dataActionExecutor, ct))
			.Where(record => contractReadScope.CanRead(record.Id))
			.ToArray();
		if (visibleContracts.Length == 0)
		{
			await DisplayMessageNoContractAccessMessageAsync(navigator, ct);
			return null;
		}

		var syncableVisibleContracts = visibleContracts
			.Where(record => record.SyncId is not null)
			.ToArray();
		// Exactly one syncable contract skips the picker. Zero or several syncable contracts both
		// lead to the picker.
		if (syncableVisibleContracts.Length == 1)
		{
			return DoGenerateLoadConfiguration(dataLoaderType, user, hasUserSession, new HashSet<long> { syncableVisibleContracts[0].SyncId!.Value });
		}

		var contractIdsRaw = await GetContractSyncIdsAsync<ContractPickerViewModel, ContractPickerViewModel.Parameter>(
			navigator,
			new ContractPickerViewModel.Parameter
			{
				BackStack = viewModelWithBackStack.ToBackStack()
			},
			ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow),
			ct);
		// A dismissed picker comes back as an empty set from GetContractSyncIdsAsync, so empty and
		// null are both treated as cancelled.
		if (contractIdsRaw is null or { Count: 0 })
		{
			return null;
		}

		return DoGenerateLoadConfiguration(dataLoaderType, user, hasUserSession, contractIdsRaw);
	}

	/// <summary>
	/// Unlike the initial load, this only checks that some readable contract exists. It then lets
	/// ResolveContractSyncIdsAsync prefer selections stored in the session over asking the user.
	/// </summary>
	public static async Task<DataLoadConfiguration?> GetSyncLoadConfigurationAsync(
		IViewModelNavigator navigator,
		IDataActionExecutor dataActionExecutor,
		IHasUserSession hasUserSession,
		CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(navigator);
		ArgumentNullException.ThrowIfNull(dataActionExecutor);
		ArgumentNullException.ThrowIfNull(hasUserSession);

		var user = await DoGetUserAsync(dataActionExecutor, hasUserSession, ct);
		if (user is null)
		{
			return null;
		}

		var dataLoaderType = hasUserSession.UserSession.DataLoaderType;

		if (dataLoaderType == DataLoader.DataLoaderType.ByAssignment)
		{
			return DoGenerateLoadConfiguration(dataLoaderType, user, hasUserSession);
		}

		var contractReadScope = new ContractReadScope(user);
		if (!await CanUserReadAnyContractAsync(dataActionExecutor, contractReadScope, ct))
		{
			await DisplayMessageNoContractAccessMessageAsync(navigator, ct);
			return null;
		}

		var contractIdsRaw = await ResolveContractSyncIdsAsync(
			navigator,
			dataActionExecutor,
			contractReadScope,
			hasUserSession,
			ct);
		if (contractIdsRaw is null or { Count: 0 })
		{
			return null;
		}

		return DoGenerateLoadConfiguration(dataLoaderType, user, hasUserSession, contractIdsRaw);
	}

	/// <summary>
	/// Only contracts with a SyncId can be selected for loading.
	/// </summary>
	private readonly record struct VisibleContractRecord(long Id, long? SyncId);
	/// <summary>
	/// Collects the user's contract Read permissions once, on the first CanRead call, and reuses
	/// them afterwards. A Global read permission allows any contract; otherwise only the contract
	/// ids listed in the permissions are allowed.
	/// </summary>
	private sealed class ContractReadScope(User user)
	{
		private readonly User User = user;
		private bool initialized;
		private bool hasGlobal;
		private HashSet<long> readableContractIds = [];

		public bool CanRead(long contractId)
		{
			EnsureInitialized();
			return hasGlobal || readableContractIds.Contains(contractId);
		}

		private void EnsureInitialized()
		{
			if (initialized)
			{
				return;
			}

			// The permissions must have been loaded with the user. DoGetUserAsync includes them; a
			// user loaded without them throws on the first CanRead.
			if (User.Permissions is null)
			{
				throw new InvalidOperationException("Permissions");
			}

			hasGlobal = false;
			readableContractIds = [];

			foreach (var permission in User.Permissions)
			{
				if (permission.Entity != Client.PermissionTypes.Contract)
				{
					continue;
				}

				if (permission.Mode != Client.PermissionMode.Read)
				{
					continue;
				}

				// Listed contract ids are still collected after a global permission is found.
				// CanRead checks hasGlobal first, so those ids then do not matter.
				if (permission.Global)
				{
					hasGlobal = true;
				}

				if (permission.Contracts is not null)
				{
					foreach (var contract in permission.Contracts)
					{
						readableContractIds.Add(contract.ContractId);
					}
				}
			}

			initialized = true;
		}
	}

	private static Task<List<VisibleContractRecord>> GetVisibleContractRecordsAsync(IDataActionExecutor dataActionExecutor, CancellationToken ct)
	{
		return dataActionExecutor.Run<List<VisibleContractRecord>>(
			async (dc, ct) => await ContractExtensions.GetVisibleContracts(dc.Set<Contract>())
				.AsNoTracking()
				.Select(contract => new VisibleContractRecord(contract.Id, contract.SyncId))
				.ToListAsync(ct),
			ct);
	}

	/// <summary>
	/// Returns a set only when exactly one readable contract has a SyncId. Zero or several readable
	/// contracts give null, so the caller falls back to the picker.
	/// </summary>
	private static async Task<HashSet<long>?> TryGetSingleAccessibleContractSyncIdAsync(
		IDataActionExecutor dataActionExecutor,
		ContractReadScope contractReadScope,
		CancellationToken ct)
	{
		return await dataActionExecutor.Run<HashSet<long>?>(
			async (dc, ct) =>
			{
				var contracts = await ContractExtensions.GetVisibleContracts(dc.Set<Contract>())
					.AsNoTracking()
					.Where(contract => contract.SyncId != null)
					.Select(contract => new { contract.Id, SyncId = contract.SyncId!.Value })
					.ToListAsync(ct);

				// Read rights are checked in memory after the query, for the same reason as in
				// GetInitialLoadConfigurationAsync.
				var accessibleContracts = contracts
					.Where(contract => contractReadScope.CanRead(contract.Id))
					.ToArray();

				return accessibleContracts.Length == 1
					? new HashSet<long>() { accessibleContracts[0].SyncId }
					: null;
			},
			ct);
	}

	/// <summary>
	/// Resolution order: with nothing stored in either storage, use the single accessible contract
	/// or the contract picker. Otherwise, a contract storage holding exactly one sync id wins.
	/// Failing that, without production cell storage, the synchronization list page is shown. A
	/// cell storage with one id is used, and any other count shows the list page. Example: contract
	/// storage with 3 ids and no cell storage leads to the list page.
	/// </summary>
	private static async Task<ISet<long>?> ResolveContractSyncIdsAsync(
		IViewModelNavigator navigator, 
		IDataActionExecutor dataActionExecutor,
		ContractReadScope contractReadScope,
		IHasUserSession hasUserSession,
		CancellationToken ct)
	{
		var contractLoadStorage = hasUserSession.UserSession.ContractLoadStorage;
		var productionCellLoadStorage = hasUserSession.UserSession.ProductionCellLoadStorage;

		if ((contractLoadStorage is null || contractLoadStorage.ContractStoreModels.Count == 0) && (productionCellLoadStorage is null || productionCellLoadStorage.Models.Count == 0))
		{
			var accessibleContractSyncIds = await TryGetSingleAccessibleContractSyncIdAsync(dataActionExecutor, contractReadScope, ct);
			if (accessibleContractSyncIds is not null)
			{
				return accessibleContractSyncIds;
			}

			return await GetContractSyncIdsAsync<ContractPickerViewModel, ContractPickerViewModel.Parameter>(
				navigator, 
				new ContractPickerViewModel.Parameter
				{ 
					BackStack = (AppDeviceIdiom.IsPhone ? navigator.GetBackStack(!AppDeviceIdiom.IsApplePhone, null) : ImmutableStack<ViewModelBackStackEntry>.Empty)
				}, 
				ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow),
				ct);
		}

		if (contractLoadStorage is not null && contractLoadStorage.ContractStoreModels.Count != 0)
		{
			var storedContractSyncIds = contractLoadStorage.ContractSyncIds;

			// A contract storage holding several ids falls through to the production cell checks
			// below.
			if (storedContractSyncIds.Count == 1)
			{
				return storedContractSyncIds;
			}
		}

		//	if there is no saved contract or multiple saved contracts, show the contract sync page 
		if (productionCellLoadStorage is null || productionCellLoadStorage.Models.Count == 0)
		{
			return await GetContractSyncIdsAsync<ContractSynchronizationListViewModel, ViewModelBackStackParameter>(
				navigator, 
				new ViewModelBackStackParameter
				{ 
					BackStack = (AppDeviceIdiom.IsPhone ? navigator.GetBackStack(!AppDeviceIdiom.IsApplePhone, null) : ImmutableStack<ViewModelBackStackEntry>.Empty)
				}, 
				ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow),
				ct);
		}

		var contractIds = productionCellLoadStorage.ContractSyncIds;

		if (contractIds.Count == 1)
		{
			return contractIds;
		}

		return await GetContractSyncIdsAsync<ContractSynchronizationListViewModel, ViewModelBackStackParameter>(
			navigator, 
			new ViewModelBackStackParameter
			{ 
				BackStack = (AppDeviceIdiom.IsPhone ? navigator.GetBackStack(!AppDeviceIdiom.IsApplePhone, null) : ImmutableStack<ViewModelBackStackEntry>.Empty)
			}, 
			ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow),
			ct);
	}

	/// <summary>
	/// AllSelectedContractSyncIds and ContractSyncIdsToLoad start as the same set. Either one
	/// becomes an empty immutable set when no ids are given.
	/// </summary>
	private static DataLoadConfiguration DoGenerateLoadConfiguration(
		DataLoader.DataLoaderType dataLoaderType, 
		User user, 
		IHasUserSession hasUserSession,
		ISet<long>? contractSyncIds = null,
		ISet<long>? contractSyncIdsToDelete = null)
	{
		var dataLoadConfiguration = new DataLoadConfiguration
		{
			DataLoaderType = dataLoaderType,
			HasUserSession = hasUserSession,
			AllSelectedContractSyncIds = contractSyncIds ?? ImmutableHashSet<long>.Empty,
			ContractSyncIdsToLoad = contractSyncIds ?? ImmutableHashSet<long>.Empty,
			ContractSyncIdsToDelete = contractSyncIdsToDelete ?? ImmutableHashSet<long>.Empty,
		};

		switch (dataLoaderType)
		{
			// After a previous sync, only the overall selection widens to the stored contract set.
			// For example, stored {1,2,3} with chosen {2} gives AllSelected {1,2,3} and ToLoad
			// {2}.
			case DataLoader.DataLoaderType.Contract:
				dataLoadConfiguration.DataLoaderSubType = DataLoader.DataLoaderSubType.AllWork;

				if (hasUserSession.UserSession.HasSynchronized)
				{
					var contractSyncIdsStore = hasUserSession.UserSession.ContractLoadStorage?.ContractSyncIds;

					if (contractSyncIdsStore is not null and { Count: > 0 })
					{
						dataLoadConfiguration.AllSelectedContractSyncIds = contractSyncIdsStore;
					}
				}

				break;
			// Same widening as the Contract case, but using the production cell storage.
			// DataLoaderSubType is not set here and keeps its initial value.
			case DataLoader.DataLoaderType.ProductionCell:
				if (hasUserSession.UserSession.HasSynchronized)
				{
					var contractSyncIdsStore = hasUserSession.UserSession.ProductionCellLoadStorage?.ContractSyncIds;

					if (contractSyncIdsStore is not null and { Count: > 0 })
					{
						dataLoadConfiguration.AllSelectedContractSyncIds = contractSyncIdsStore;
					}
				}

				break;
			// Covers ByAssignment and any other type. The subtype comes from the user's
			// MobileSustainmentAllWork check.
			default:
				dataLoadConfiguration.DataLoaderSubType = user.MobileSustainmentAllWork()
					? DataLoader.DataLoaderSubType.AllWork
					: DataLoader.DataLoaderSubType.MyWork;
				break;
		}



		return dataLoadConfiguration;
	}

	/// <summary>
	/// Finds the user whose SyncId equals the session's UserId, including permissions and their
	/// contracts for ContractReadScope. Returns null when there is no match.
	/// </summary>
	private static Task<User?> DoGetUserAsync(IDataActionExecutor dataActionExecutor, IHasUserSession hasUserSession, CancellationToken ct)
	{
		return dataActionExecutor.Run(async (dc, ct) =>
		{
			var user = await dc.Set<User>()
				.Include(user => user.Permissions)
					.ThenInclude(permission => permission.Contracts)
				.AsNoTracking()
				.FirstOrDefaultAsync(it => it.SyncId == hasUserSession.UserSession.UserId, ct);

			return user;
		}, ct);
	}

	/// <summary>
	/// Opens a TViewModel page and awaits the id set it produces. A null navigation result becomes
	/// an empty set, which callers treat as cancelled.
	/// </summary>
	private static async Task<ISet<long>> GetContractSyncIdsAsync<TViewModel, TParameter>(
		IViewModelNavigator navigator,
		TParameter parameter,
		IViewPresenterOptions? options,
		CancellationToken ct)
		where TViewModel : ViewModelWithBackStack<TParameter, ISet<long>>
		where TParameter : ViewModelBackStackParameter
	{
		var contractSyncIdFromPageResult = await navigator.Navigate<TViewModel, TParameter>(parameter, options, ct);
		if (contractSyncIdFromPageResult is null)
		{
			return new HashSet<long>();
		}

		return await contractSyncIdFromPageResult.Result;
	}

	/// <summary>
	/// Only contract ids are checked, not SyncId. A user whose only readable contracts have no
	/// SyncId still passes this check.
	/// </summary>
	private static Task<bool> CanUserReadAnyContractAsync(IDataActionExecutor dataActionExecutor, ContractReadScope contractReadScope, CancellationToken ct)
	{
		return dataActionExecutor.Run(async (DataContext dc, CancellationToken ct) =>
		{
			var visibleContracts = await ContractExtensions.GetVisibleContracts(dc.Set<Contract>())
				.Select(contract => contract.Id)
				.ToListAsync(ct);
			return visibleContracts.Any(contractReadScope.CanRead);
		}, ct);
	}

	private static async Task DisplayMessageNoContractAccessMessageAsync(IViewModelNavigator navigator, CancellationToken ct)
	{
		var messagePageResult = await navigator.NavigateMessage(AppResources.PleaseContactYourSystemAdministratorNoContractAccess, null, ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), ct);
		// When a message page was shown, waits for it to close before the caller returns null.
		if (messagePageResult is null)
		{
			return;
		}

		await messagePageResult.Result;
	}
}
