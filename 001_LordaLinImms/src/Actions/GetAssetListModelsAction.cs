/*
 * Builds a filtered, sorted and optionally paged list of assets and, on the first or only page, a
 * summary bar with shown and hidden counts. Execute looks up the selected system's materialized
 * path once and passes it to BuildFilteredAssetQuery. That method adds each non-empty filter set
 * onto the query from BuildBaseAssetQuery. Execute then sorts, pages and projects the rows into
 * AssetListModel objects. The summary rebuilds the base and filtered queries without paging so it
 * can count them. Filter, search and sort properties must be set before Execute runs, because the
 * query lambdas read them when EF translates the query.
 */
using System.Diagnostics;
using System.Linq.Expressions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

/// <summary>
/// An empty filter set adds no condition. Each non-empty set narrows the result, and all sets are
/// combined with AND.
/// </summary>
public class GetAssetListModelsAction : IDataAction<AssetListDataModel>, IPageable {
	private const string TypeName = nameof(GetAssetListModelsAction);

	private readonly ILogger logger = Logging.GetLogger<GetAssetListModelsAction>();

	public string SearchText { get; set; }
	public string SearchQuery { get; set; }
	public string SortItem { get; set; }
	public int Page { get; set; }
	public int PageSize { get; set; }
	public long SystemId { get; set; }
	public HashSet<long> ProductionCellTaskTemplateIds { get; init; } = [];
	public HashSet<long> UserIds { get; set; } = [];
	public HashSet<long> StatusIds { get; set; } = [];
	public HashSet<AssetConditionUsability> UsabilityIds { get; set; } = [];
	public HashSet<long> ManufacturerIds { get; set; } = [];
	public HashSet<long> ModelIds { get; set; } = [];
	public HashSet<long> ContractIds { get; set; } = [];
	public HashSet<long> LocationIds { get; set; } = [];
	public HashSet<long> ConditionCodeIds { get; set; } = [];
	public bool SortAscending { get; set; } = true;

	public async Task<AssetListDataModel> Execute(DataContext dc, CancellationToken ct = default) {
		ArgumentNullException.ThrowIfNull(dc);
		long totalStartTimestamp = Stopwatch.GetTimestamp();
		logger.LogInformation("Executing {TypeName} ...", TypeName);

		// This is null when SystemId is 0, and also when no device has that Id. In the second case
		// the base query matches nothing.
		string systemPath = await ResolveSystemPathAsync(dc, ct);
		IQueryable<Asset> filteredQuery = BuildFilteredAssetQuery(dc, systemPath);
		// Sorting happens before paging, so Skip and Take pick rows from the sorted sequence. A
		// null or unrecognized SortItem leaves the query unsorted.
		filteredQuery = OrderBySortItemDirection(filteredQuery, SortItem, SortAscending);

		IPageable pageable = this;
		if (pageable.IsPaged) {
			filteredQuery = filteredQuery.Skip(pageable.Offset).Take(pageable.PageSize);
		}

		AssetListModel[] models = await ProjectToAssetListModelsAsync(filteredQuery, ct);
		var model = new AssetListDataModel {
			Models = models
		};

		// Later pages leave SummaryBarModel unset, which saves the two count queries the summary
		// needs.
		if (!pageable.IsPaged || pageable.Page == 0) {
			model.SummaryBarModel = await ResolveSummaryAsync(dc, systemPath, ct);
		}

		logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));
		return model;
	}

	/// <summary>
	/// The hidden count is the number of base assets minus the number of filtered assets. For
	/// example, 120 base assets with 45 passing the filters give ShownItemsCount 45 and
	/// HiddenByFiltersItemsCount 75. If the system path is missing, zeros are returned without
	/// querying.
	/// </summary>
	private async Task<EntityListSummaryBarModel> ResolveSummaryAsync(DbContext dc, string systemPath, CancellationToken ct) {
		ct.ThrowIfCancellationRequested();

		IQueryable<Asset> baseQuery = BuildBaseAssetQuery(dc, systemPath, out bool systemFilterValid);
		if (!systemFilterValid) {
			return new EntityListSummaryBarModel {
				EntityNamePlural = AppResources.Assets,
				ShownItemsCount = 0,
				HiddenByFiltersItemsCount = 0,
				HideOpenCountInfo = true
			};
		}

		int totalCount = await baseQuery.CountAsync(ct);
		IQueryable<Asset> filteredQuery = BuildFilteredAssetQuery(dc, systemPath);
		int filteredCount = await filteredQuery.CountAsync(ct);

		return new EntityListSummaryBarModel {
			EntityNamePlural = AppResources.Assets,
			ShownItemsCount = filteredCount,
			HiddenByFiltersItemsCount = totalCount - filteredCount,
			HideOpenCountInfo = true
		};
	}

	private IQueryable<Asset> BuildFilteredAssetQuery(DbContext dc, string systemPath) {
		IQueryable<Asset> filteredQuery = BuildBaseAssetQuery(dc, systemPath, out bool systemFilterValid);
		if (!systemFilterValid) {
			return filteredQuery;
		}

		if (ContractIds.Count != 0) {
			// The contract ids stay an IQueryable, so EF composes them into the asset query as a
			// subquery instead of loading them first.
			IQueryable<long> contractAssetIds = GetContractAssetIds(dc);
			filteredQuery = filteredQuery.Where(asset => contractAssetIds.Contains(asset.Id));
		}

		// Keeps only assets that own a device with an open, in-progress or paused task built from
		// one of the listed templates.
		if (ProductionCellTaskTemplateIds.Count != 0) {
			IQueryable<DeviceTask> deviceTaskQuery = dc.Set<DeviceTask>().AsNoTracking();
			IQueryable<DeviceTask> matchingDeviceTaskQuery = deviceTaskQuery
				.Where(deviceTask => deviceTask.TaskTemplateId != null &&
				                      ProductionCellTaskTemplateIds.Contains(deviceTask.TaskTemplateId.Value) &&
				                      (deviceTask.Status == TaskStatus.Open ||
				                       deviceTask.Status == TaskStatus.InProgress ||
				                       deviceTask.Status == TaskStatus.Paused));

			IQueryable<Device> deviceQuery = dc.Set<Device>()
				.AsNoTracking()
				.Where(device => device.AssetId != null);

			// The join maps each matching task to its device's asset id. Distinct removes the
			// repeats that occur when one asset has several matching tasks.
			IQueryable<long> productionAssetIds = matchingDeviceTaskQuery.Join(deviceQuery,
					deviceTask => deviceTask.DeviceId,
					device => device.Id,
					(_, device) => device.AssetId!.Value)
				.Distinct();
			filteredQuery = filteredQuery.Where(asset => productionAssetIds.Contains(asset.Id));
		}

		if (UserIds.Count != 0) {
			filteredQuery = filteredQuery.Where(asset => asset.AssignedToId != null && UserIds.Contains(asset.AssignedToId.Value));
		}

		if (StatusIds.Count != 0) {
			filteredQuery = filteredQuery.Where(asset => asset.StateId != null && StatusIds.Contains(asset.StateId.Value));
		}

		if (UsabilityIds.Count != 0) {
			// NotSet matches condition codes whose Usability is null. Because of the next line,
			// assets that have no condition code at all are still dropped. For example, with only
			// NotSet selected, an asset whose code has null Usability is kept, and an asset with
			// no code is excluded.
			bool includeNotSet = UsabilityIds.Contains(AssetConditionUsability.NotSet);
			filteredQuery = filteredQuery.Where(asset => asset.ConditionCodeId != null);

			filteredQuery = includeNotSet
				? filteredQuery.Where(asset => asset.ConditionCode != null && (asset.ConditionCode.Usability == null || UsabilityIds.Contains(asset.ConditionCode.Usability.Value)))
				: filteredQuery.Where(asset => asset.ConditionCode != null && asset.ConditionCode.Usability != null && UsabilityIds.Contains(asset.ConditionCode.Usability.Value));
		}

		// The manufacturer filter goes through the asset's model, so assets without a model or
		// without a model manufacturer are excluded.
		if (ManufacturerIds.Count != 0) {
			filteredQuery = filteredQuery
				.Where(asset => asset.Model != null && asset.Model.ManufacturerId != null &&
				                ManufacturerIds.Contains(asset.Model.ManufacturerId.Value));
		}

		if (ModelIds.Count != 0) {
			filteredQuery = filteredQuery.Where(asset => asset.ModelId != null && ModelIds.Contains(asset.ModelId.Value));
		}

		if (LocationIds.Count != 0) {
			filteredQuery = filteredQuery.Where(asset => asset.LocationId != null && LocationIds.Contains(asset.LocationId.Value));
		}

		if (ConditionCodeIds.Count != 0) {
			filteredQuery = filteredQuery.Where(asset => asset.ConditionCodeId != null && ConditionCodeIds.Contains(asset.ConditionCodeId.Value));
		}

		// SearchQuery is matched only against Name, while SearchText below spans five columns.
		// When both are set, both conditions apply. Any % or _ in the text keeps its LIKE meaning.
		if (!string.IsNullOrWhiteSpace(SearchQuery)) {
			filteredQuery = filteredQuery.Where(asset => EF.Functions.Like(asset.Name, $"%{SearchQuery}%"));
		}

		if (string.IsNullOrWhiteSpace(SearchText)) {
			return filteredQuery;
		}

		// For example, SearchText "pump" becomes "%pump%". That pattern keeps any asset whose
		// Name, SerialNum, Tag, CostCode or Job contains "pump".
		string pattern = $"%{SearchText}%";
		return filteredQuery.Where(asset =>
			EF.Functions.Like(asset.Name, pattern) ||
			EF.Functions.Like(asset.SerialNum, pattern) ||
			EF.Functions.Like(asset.Tag, pattern) ||
			EF.Functions.Like(asset.CostCode, pattern) ||
			EF.Functions.Like(asset.Job, pattern));
	}

	/// <summary>
	/// Excludes reference-synced, disabled and unnamed assets, plus assets with no materialized
	/// path. systemFilterValid becomes false only when a SystemId is set but its path could not be
	/// found.
	/// </summary>
	private IQueryable<Asset> BuildBaseAssetQuery(DbContext dc, string systemPath, out bool systemFilterValid) {
		systemFilterValid = true;
		IQueryable<Asset> baseQuery = dc.Set<Asset>()
			.AsNoTracking()
			.Where(asset => !asset.SyncStatus.HasFlag(DataSyncStatus.IsReference))
			.Where(asset => !asset.Disabled)
			.Where(asset => !string.IsNullOrWhiteSpace(asset.Name))
			.Where(asset => asset.MaterializedPath != null);

		// SystemId 0 means no system restriction.
		if (SystemId == 0) {
			return baseQuery;
		}

		if (string.IsNullOrEmpty(systemPath)) {
			systemFilterValid = false;
			// An always-false predicate empties the query while keeping it an IQueryable, so
			// callers can still compose it and count it.
			return baseQuery.Where(_ => false);
		}

		// Assets with no devices always pass. Other assets need at least one device whose path
		// begins with the system's path, which places that device under the system.
		return baseQuery.Where(asset => !asset.Devices.Any() || asset.Devices.Any(d => d.MaterializedPath.Path.StartsWith(systemPath) || systemPath == ""));
	}

	private IQueryable<long> GetContractAssetIds(DbContext dc) {
		return dc.Set<AssetContract>()
			.AsNoTracking()
			.Where(assetContract => ContractIds.Contains(assetContract.ContractId))
			.Select(assetContract => assetContract.AssetId);
	}

	private async Task<string> ResolveSystemPathAsync(DataContext dc, CancellationToken ct) {
		if (SystemId == 0) {
			return null;
		}

		return await dc.Set<Device>()
			.AsNoTracking()
			.Where(d => d.Id == SystemId)
			.Select(d => d.MaterializedPath.Path)
			.FirstOrDefaultAsync(ct);
	}

	/// <summary>
	/// The projection runs in the database. The null checks on navigations give null fields for
	/// assets that lack a model, type, category, state or location.
	/// </summary>
	private static async Task<AssetListModelData[]> ProjectToAssetListAsync(IQueryable<Asset> query, CancellationToken ct) {
		return await query.Select(asset => new AssetListModelData(
				asset.Id,
				asset.SyncId,
				asset.Uuid,
				asset.Name,
				asset.Model != null && asset.Model.Type != null && asset.Model.Type.Category != null ? asset.Model.Type.Category.Type : null,
				asset.Model != null && asset.Model.Type != null ? asset.Model.Type.Name : null,
				asset.State != null ? asset.State.Name : null,
				asset.StateId,
				asset.State.GetStateArgbColor(),
				asset.Model != null ? asset.Model.TypeId : null,
				asset.ModelId,
				asset.LocationId,
				asset.Location != null ? asset.Location.FullPathName : null))
			.ToArrayAsync(ct);
	}

	/// <summary>
	/// Wraps each projected row in an AssetListModel, keeping the query's order.
	/// </summary>
	private static async Task<AssetListModel[]> ProjectToAssetListModelsAsync(IQueryable<Asset> query, CancellationToken ct) {
		AssetListModelData[] dataArray = await ProjectToAssetListAsync(query, ct);
		var models = new AssetListModel[dataArray.Length];

		for (int index = 0; index < dataArray.Length; index++) {
			models[index] = new AssetListModel(dataArray[index]);
		}

		return models;
	}

	/// <summary>
	/// The bool argument sets the direction for every key. Every case except Name breaks ties by
	/// asset name. For Status, states with no Order map to Int32.MaxValue, so they come last when
	/// ascending and first when descending.
	/// </summary>
	private static IQueryable<Asset> OrderBySortItemDirection(IQueryable<Asset> query, string? sortItem, bool sortAscending = true) {
		return sortItem switch {
			"Name" => query.OrderBy(asset => asset.Name, sortAscending),
			"Status" => query.OrderBy(asset => asset.State!.Order ?? Int32.MaxValue, sortAscending)
				.ThenBy(asset => asset.Name, sortAscending),
			"Assigned To" => query.OrderBy(asset => asset.AssignedTo!.Name, sortAscending)
				.ThenBy(asset => asset.Name, sortAscending),
			"Manufacturer" => query.OrderBy(asset => asset.Model!.Manufacturer!.Name, sortAscending)
				.ThenBy(asset => asset.Name, sortAscending),
			"Model" => query.OrderBy(asset => asset.Model!.Name, sortAscending)
				.ThenBy(asset => asset.Name, sortAscending),
			"Location" => query.OrderBy(asset => asset.Location!.Name, sortAscending)
				.ThenBy(asset => asset.Name, sortAscending),
			"Condition Code" => query.OrderBy(asset => asset.ConditionCode!.Name, sortAscending)
				.ThenBy(asset => asset.Name, sortAscending),
			_ => query
		};
	}
}
