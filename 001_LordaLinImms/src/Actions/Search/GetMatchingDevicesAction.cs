using System.Diagnostics;
using DynamicData;
using LordaLin.Imms.Actions.Search.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingDevicesAction : SearchAction, IDataAction<ICollection<DeviceSearchListModel>> {
	private const string TypeName = nameof(GetMatchingDevicesAction);
	
	private long? systemId;
	
	private readonly ILogger logger;

	public GetMatchingDevicesAction(string searchQuery, long? systemId, char[]? delimiters = null)
		: base(searchQuery, delimiters) {
		this.systemId = systemId;
		logger = Logging.GetLogger<GetMatchingDevicesAction>();
	}
	
	public async Task<ICollection<DeviceSearchListModel>> Execute(DataContext dc, CancellationToken ct = default) {
		ArgumentNullException.ThrowIfNull(dc);
		ct.ThrowIfCancellationRequested();
		
		long totalWatchStartTimestamp = Stopwatch.GetTimestamp();
		logger.LogInformation("Executing {TypeName} ...", TypeName);
		// An empty device table skips every query below and returns an empty list, so callers
		// never get null.
		if (!await dc.Set<Device>().AnyAsync(ct)) {
			logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
			return new List<DeviceSearchListModel>();
		}

		ISet<DeviceSearchListModel> allDevices = await ResolveDevicesAsync(dc, ct);
		// Recorded before the unions so the substring budget counts only direct matches, not the
		// type, asset or update matches added after.
		int directMatchCount = allDevices.Count;
		// The direct query is capped at 100. Reaching exactly 100 means the result is already
		// full, so the type, asset, update and substring queries are skipped.
		if (allDevices.Count == 100) {
			logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
			return allDevices;
		}
		
		allDevices.UnionWith(await ResolveDevicesWithMatchingTypesAsync(dc, ct));
		allDevices.UnionWith(await ResolveDevicesWithMatchingAssetsAsync(dc, ct));
		allDevices.UnionWith(await ResolveDevicesWithMatchingUpdateDescriptionAsync(dc, ct));
		
		// The budget is 100 minus the direct matches. For example, 40 direct matches leave room
		// for up to 60 substring matches. Ids already collected are excluded so substring hits
		// never duplicate an earlier match.
		ISet<DeviceSearchListModel> substringDevices = await ResolveDevicesBySubstringAsync(
			dc,
			allDevices.Select(model => model.Id).ToHashSet(),
			100 - directMatchCount,
			ct
		);

		// Over the limit, substring hits still get a fixed share. For example, with 130 collected
		// and 20 substring devices, the first 80 collected are kept and the 20 are appended. No
		// system ordering or custom-field search happens on this path.
		if (allDevices.Count >= 100) {
			logger.LogInformation("{TypeName} completed (max results reached). Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
			return allDevices
				.Take(100 - substringDevices.Count)
				.Concat(substringDevices)
				.ToHashSet();
		}

		// The system device is loaded only when results are under the limit, because only this
		// path reorders by descendants.
		Device? rootNode = systemId == null ? null : await DeviceAction.GetDeviceAsync(
			dc,
			systemId.Value,
			ct
		);

		List<DeviceSearchListModel> matchingDevices = new(allDevices);

		// Substring devices take part in the descendant test, but only devices from the other
		// sources are moved to the front here. Substring devices are still appended last, below.
		DeviceSearchListModel[] matchingDescendants = rootNode == null ? [] : rootNode
			.SelectDescendants(allDevices.Concat(substringDevices))
			.ToArray();
		// With no matching descendants, the list keeps the order of the combined set.
		if (matchingDescendants.Length > 0) {
			matchingDevices.Clear();
			matchingDevices.AddRange(matchingDescendants);
			// Except keeps every non-descendant after the descendants, so reordering never drops a
			// match.
			matchingDevices.AddRange(allDevices.Except(matchingDescendants));
		}

		// Custom-field matches are added after the name, type, asset and update matches and before
		// substring matches. They are ordered under the same system device.
		ICollection<DeviceSearchListModel> customFieldMatchingDevices = await ResolveDevicesWithCustomFieldsAsync(dc, rootNode, ct);
		if (customFieldMatchingDevices.Count > 0) {
			matchingDevices.AddRange(customFieldMatchingDevices);
		}

		matchingDevices.AddRange(substringDevices);

		logger.LogInformation("{Type} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
		// The hash set collapses any device reached by several sources, using the model's own
		// equality.
		return matchingDevices.ToHashSet();
	}

	/// <summary>
	/// Substring matching over name, display name and UUID. Every result is flagged as an identity
	/// substring match and carries no description.
	/// </summary>
	private async Task<ISet<DeviceSearchListModel>> ResolveDevicesBySubstringAsync(
		DbContext dc,
		ISet<long> excludedIds,
		int count,
		CancellationToken ct
	) {
		IQueryable<RelatedDeviceResult> query = GetDevicesBySubstringSearch(
			dc,
			QueryFragments,
			count,
			excludedIds
		);
		
		List<RelatedDeviceResult> matches = await query
			.ToListAsync(ct);
		
		// IsIdentitySubstringMatch marks these results apart from ranked direct matches.
		return await BuildDeviceModelsAsync(
			dc,
			matches,
			(record, _, searchQuery) => new DeviceSearchListModel(record) {
				IdSnippets = SearchExtensions.FilterValid([record.DisplayName, record.Name], searchQuery),
				IsIdentitySubstringMatch = true,
				FieldSnippets = SearchExtensions.FilterValid([record.Uuid], searchQuery),
				Description = null,
				MatchingName = HighlightSubstring(record.ResolveName, QueryFragments),
				Uuid = HighlightSubstring(record.Uuid, QueryFragments)
			},
			SearchQuery,
			ct
		);
	}

	/// <summary>
	/// Direct name, display name, description and UUID matches, limited to 100. A name is only
	/// highlighted when the name itself matched.
	/// </summary>
	private async Task<ISet<DeviceSearchListModel>> ResolveDevicesAsync(DbContext dc, CancellationToken ct) {
		IQueryable<DirectDeviceMatch> queryableDirectDeviceMatches = GetMatchingDevices(
			dc,
			QueryFragments,
			100
		);
		
		List<DirectDeviceMatch> directDeviceMatches = await queryableDirectDeviceMatches
			.ToListAsync(ct);

		return (await BuildDeviceModelsAsync(
			dc,
			directDeviceMatches,
			(record, match, searchQuery) => new DeviceSearchListModel(record) {
				IdSnippets = SearchExtensions.FilterValid([
					match.NameSnippet == null ? null : record.Name,
					match.DisplayNameSnippet == null ? null : record.DisplayName
				], searchQuery),
				FieldSnippets = SearchExtensions.FilterValid([
					match.DescriptionSnippet,
					match.UuidSnippet
				], searchQuery),
				Description = match.DescriptionSnippet,
				MatchingName = match.NameSnippet == null ? null : HighlightSubstring(record.ResolveName, QueryFragments),
				Uuid = HighlightSubstring(record.Uuid, QueryFragments)
			},
			SearchQuery,
			ct
		)).ToHashSet();
	}

	private async Task<ISet<DeviceSearchListModel>> ResolveDevicesWithMatchingTypesAsync(DbContext dc, CancellationToken ct) {
		IQueryable<RelatedDeviceResult> ftsQuery = GetMatchingTypesForDevices(
			dc,
			QueryFragments,
			100
		);
		
		List<RelatedDeviceResult> ftsMatches = await ftsQuery
			.ToListAsync(ct);

#if DEVICE_TYPE_CUSTOM_FIELDS_COPY // other version: ResolveDeviceTypesWithCustomFieldsAsync is declared nowhere and no piece says what a type custom field match is
		ISet<DeviceSearchListModel> typeMatchingDevices = await ResolveDeviceTypesWithCustomFieldsAsync(dc, ct);
#else
		ISet<DeviceSearchListModel> typeMatchingDevices = new HashSet<DeviceSearchListModel>();
#endif
		
		ISet<DeviceSearchListModel> matches = await BuildDeviceModelsAsync(
			dc,
			ftsMatches,
			(record, match, searchQuery) => new DeviceSearchListModel(record) {
				FieldSnippets = SearchExtensions.FilterValid([match.Snippet], searchQuery),
				DeviceType = match.Match
			},
			SearchQuery,
			ct
		);

		// Devices found through type custom fields are merged with direct type-name matches. The
		// set removes overlaps.
		return matches.Concat(typeMatchingDevices).ToHashSet();
	}

	private async Task<ISet<DeviceSearchListModel>> ResolveDevicesWithMatchingAssetsAsync(DbContext dc, CancellationToken ct) {
		IQueryable<AssetDeviceResult> assetSubstrQuery = GetMatchingAssetsForDevices(
			dc,
			QueryFragments,
			100
		);
		
		List<AssetDeviceResult> ftsMatches = await assetSubstrQuery
			.ToListAsync(ct);

		return await BuildDeviceModelsAsync(
			dc,
			ftsMatches,
			(record, match, searchQuery) => new DeviceSearchListModel(record) {
				FieldSnippets = new[] { match.NameSnippet, match.TagSnippet, match.NumberSnippet }.FilterValid(searchQuery),
				AssetName = match.NameMatch,
				AssetTag = match.TagMatch,
				AssetNumber = match.NumberMatch
			},
			SearchQuery,
			ct
		);
	}

	/// <summary>
	/// Combines string, double, long and file custom-field matches. Devices under the given system
	/// come first, then all others.
	/// </summary>
	private async Task<ICollection<DeviceSearchListModel>> ResolveDevicesWithCustomFieldsAsync(DbContext dc, Device? parent, CancellationToken ct) {
		ct.ThrowIfCancellationRequested();

		ISet<DeviceSearchListModel> stringFieldDevices = await ResolveDeviceStringFieldsAsync(dc, ct);
		ISet<DeviceSearchListModel> doubleFieldDevices = await ResolveDeviceDoubleFieldsAsync(dc, ct);
		ISet<DeviceSearchListModel> longFieldDevices = await ResolveDeviceLongFieldsAsync(dc, ct);
		ISet<DeviceSearchListModel> fileFieldsDevices = await ResolveDeviceFileFieldsAsync(dc, ct);
		
		HashSet<DeviceSearchListModel> allCfDeviceMatches = new(stringFieldDevices);
		allCfDeviceMatches.UnionWith(doubleFieldDevices);
		allCfDeviceMatches.UnionWith(longFieldDevices);
		allCfDeviceMatches.UnionWith(fileFieldsDevices);
		
		// An empty collection is returned, never null, so the caller's Count check is always
		// valid.
		if (allCfDeviceMatches.Count == 0) return ArraySegment<DeviceSearchListModel>.Empty;

		List<DeviceSearchListModel> cfMatchedDescendants = parent == null ? [] : parent
			.SelectDescendants(allCfDeviceMatches)
			.ToList();

		// This Add takes a whole sequence, so all custom-field matches outside the system follow
		// its descendants in one step.
		cfMatchedDescendants.Add(allCfDeviceMatches.Except(cfMatchedDescendants));
		return cfMatchedDescendants;
	}

	private async Task<ISet<DeviceSearchListModel>> ResolveDeviceStringFieldsAsync(DbContext dc, CancellationToken ct) {
		IQueryable<AttributeDeviceMatch> ftsVariableQuery = GetMatchingStringCustomFieldsForDevices(
			dc,
			QueryFragments,
			100
		);

		List<AttributeDeviceMatch> ftsMatches = await ftsVariableQuery
			.ToListAsync(ct);

		return await BuildDeviceAttributeModelsAsync(
			dc,
			ftsMatches,
			(record, attributeName, eav, searchQuery) => new DeviceSearchListModel(record) {
				FieldSnippets = SearchExtensions.FilterValid([attributeName, eav.Snippet], searchQuery),
				StringAttributeName = attributeName,
				StringField = eav.Match
			},
			SearchQuery,
			ct
		);
	}

	private async Task<ISet<DeviceSearchListModel>> ResolveDeviceDoubleFieldsAsync(DbContext dc, CancellationToken ct) {
		IQueryable<AttributeDeviceMatch> ftsVariableQuery = GetMatchingDoubleCustomFieldsForDevices(
			dc,
			QueryFragments,
			100
		);

		List<AttributeDeviceMatch> ftsMatches = await ftsVariableQuery
			.ToListAsync(ct);

		return await BuildDeviceAttributeModelsAsync(
			dc,
			ftsMatches,
			(record, attributeName, eav, searchQuery) => new DeviceSearchListModel(record) {
				FieldSnippets = SearchExtensions.FilterValid([attributeName, eav.Snippet], searchQuery),
				DoubleAttributeName = attributeName,
				DoubleField = eav.Match
			},
			SearchQuery,
			ct
		);
	}

	private async Task<ISet<DeviceSearchListModel>> ResolveDeviceLongFieldsAsync(DbContext dc, CancellationToken ct) {
		IQueryable<AttributeDeviceMatch> ftsVariableQuery = GetMatchingLongCustomFieldsForDevices(
			dc,
			QueryFragments,
			100
		);

		List<AttributeDeviceMatch> ftsMatches = await ftsVariableQuery
			.ToListAsync(ct);

		return await BuildDeviceAttributeModelsAsync(
			dc,
			ftsMatches,
			(record, attributeName, eav, searchQuery) => new DeviceSearchListModel(record) {
				FieldSnippets = SearchExtensions.FilterValid([attributeName, eav.Snippet], searchQuery),
				LongAttributeName = attributeName,
				LongField = eav.Match
			},
			SearchQuery,
			ct
		);
	}

	private async Task<ISet<DeviceSearchListModel>> ResolveDeviceFileFieldsAsync(DbContext dc, CancellationToken ct) {
		IQueryable<AttributeDeviceMatch> ftsFileQuery = GetMatchingFileCustomFieldsForDevices(
			dc,
			QueryFragments,
			100
		);

		List<AttributeDeviceMatch> ftsMatches = await ftsFileQuery
			.ToListAsync(ct);

		return await BuildDeviceAttributeModelsAsync(
			dc,
			ftsMatches,
			(record, attributeName, eav, searchQuery) => new DeviceSearchListModel(record) {
				FieldSnippets = SearchExtensions.FilterValid([attributeName, eav.Snippet], searchQuery),
				FileAttributeName = attributeName,
				FileField = eav.Match
			},
			SearchQuery,
			ct
		);
	}
	
	/// <summary>
	/// Matches on update notes. Only the snippet is shown as a field.
	/// </summary>
	private async Task<ISet<DeviceSearchListModel>> ResolveDevicesWithMatchingUpdateDescriptionAsync(DbContext dc, CancellationToken ct) {
		IQueryable<RelatedDeviceResult> updateQuery = GetMatchingUpdatesForDevices(
			dc,
			QueryFragments,
			100
		);
		
		List<RelatedDeviceResult> ftsMatches = await updateQuery
			.ToListAsync(ct);

		return await BuildDeviceModelsAsync(
			dc,
			ftsMatches,
			(record, match, searchQuery) => new DeviceSearchListModel(record) {
				FieldSnippets = [match.Snippet],
				UpdateDescription = match.Match
			},
			SearchQuery,
			ct
		);
	}

	/// <summary>
	/// Builds models like BuildDeviceModelsAsync, then sets VisibilityHidden from the latest state
	/// behavior of the matched type attribute.
	/// </summary>
	private async Task<ISet<DeviceSearchListModel>> BuildDeviceAttributeModelsAsync(
		DbContext dc,
		IReadOnlyCollection<AttributeDeviceMatch> ftsMatches,
		Func<DeviceSearchListModel.DeviceRecord, string, AttributeDeviceMatch, string, DeviceSearchListModel> createModel,
		string searchQuery,
		CancellationToken ct
	) {
		ISet<DeviceSearchListModel> matches = await MapAttributeMatchesAsync(
			dc,
			ftsMatches,
			searchQuery,
			createModel,
			ct
		);

		// All behaviors are read once per call and grouped by type attribute, instead of being
		// queried per match.
		Dictionary<long, List<DeviceTypeAttributeStateBehavior>> behaviorsByTypeAttribute = (await ResolveTypeStateBehaviorsAsync(dc, ct))
			.GroupBy(behavior => behavior.AssociationId ?? 0)
			.ToDictionary(group => group.Key, group => group.ToList());

		foreach (AttributeDeviceMatch match in ftsMatches) {
			// Models are found again by device id, so only devices that survived the top-100 cut
			// and record lookup get a visibility flag.
			DeviceSearchListModel? model = matches.SingleOrDefault(item => item.Id == match.DeviceId);
			if (model == null) continue;
			
			// Several behaviors can exist per type attribute. The one with the highest Id is taken
			// as the current one.
			DeviceTypeAttributeStateBehavior? latestBehavior = behaviorsByTypeAttribute.GetValueOrDefault(match.AttributeId)?.MaxBy(behavior => behavior.Id);

			// A device with several matching attributes keeps the flag from its last match in
			// ftsMatches, because each iteration overwrites it.
			model.VisibilityHidden = latestBehavior is { Behavior: Client.FieldBehavior.Hidden };
		}

		return matches;
	}

	/// <summary>
	/// Shared model builder: dedupes and caps matches, loads device records, then maps each match
	/// through createModel.
	/// </summary>
	private async Task<ISet<DeviceSearchListModel>> BuildDeviceModelsAsync<TMatch>(
		DbContext dc,
		IReadOnlyCollection<TMatch> matches,
		Func<DeviceSearchListModel.DeviceRecord, TMatch, string, DeviceSearchListModel> createModel,
		string searchQuery,
		CancellationToken ct
	) where TMatch : IDeviceMatch {
		if (matches.Count == 0) {
			return new HashSet<DeviceSearchListModel>();
		}

		// Several matches can name the same device. This keeps up to 100 distinct devices, chosen
		// by rank.
		IReadOnlyList<TMatch> topMatches = TakeTopDistinctBy(
			matches,
			it => it.Rank,
			it => it.DeviceId,
			100
		);

		Dictionary<long, DeviceSearchListModel.DeviceRecord> deviceRecords = await ResolveDeviceRecordsAsync(
			dc,
			topMatches.Select(it => it.DeviceId),
			ct
		);

		// No records means every match pointed at a missing device, so the result is empty.
		if (deviceRecords.Count == 0) {
			return new HashSet<DeviceSearchListModel>();
		}

		// Matches whose device record was not found are dropped rather than passed to createModel
		// with a missing record.
		return topMatches
			.Select(it => deviceRecords.TryGetValue(it.DeviceId, out DeviceSearchListModel.DeviceRecord? record)
				? createModel(record, it, searchQuery)
				: null)
			.OfType<DeviceSearchListModel>()
			.ToHashSet();
	}

	private async Task<Dictionary<long, DeviceSearchListModel.DeviceRecord>> ResolveDeviceRecordsAsync(
		DbContext dc,
		IEnumerable<long> deviceIds,
		CancellationToken ct
	) {
		// Ids of zero or below are discarded before the database lookup. A lookup with no ids left
		// is skipped.
		HashSet<long> ids = deviceIds
			.Where(id => id > 0)
			.Distinct()
			.ToHashSet();

		if (ids.Count == 0) {
			return [];
		}

		// Read-only projection: no tracking, so the entities loaded for search results are not
		// attached to the context.
		return await dc
			.Set<Device>()
			.AsNoTracking()
			.Include(device => device.Type)
			.Where(device => ids.Contains(device.Id))
			.Select(device => new DeviceSearchListModel.DeviceRecord {
				Id = device.Id,
				Uuid = device.Uuid,
				Name = device.Name,
				DisplayName = device.DisplayName,
				MaterializedPath = device.MaterializedPath.Path
			})
			.ToDictionaryAsync(device => device.Id, ct);
	}

	private static async Task<ISet<DeviceSearchListModel>> FilterDeviceCustomFieldsByVisibilityAsync(
		DbContext dc,
		IEnumerable<DeviceSearchListModel> devices,
		CancellationToken ct
	) {
		await ResolveAttributesAsync(dc, ct);
		await ResolveTypeStateBehaviorsAsync(dc, ct);

		return new HashSet<DeviceSearchListModel>();
	}

	private static Task<List<EavAttribute>> ResolveAttributesAsync(DbContext dc, CancellationToken ct) {
		return dc.Set<EavAttribute>()
			.AsNoTracking()
			.ToListAsync(ct);
	}

	private static Task<List<DeviceTypeAttributeStateBehavior>> ResolveTypeStateBehaviorsAsync(DbContext dc, CancellationToken ct) {
		return dc.Set<DeviceTypeAttributeStateBehavior>()
			.AsNoTracking()
			.ToListAsync(ct);
	}

	/// <summary>
	/// Enabled, non-reference devices, for the queries below.
	/// </summary>
	private static IQueryable<Device> SearchableDevices(DbContext dc) {
		return dc.Set<Device>()
			.Where(device => !device.Disabled && !device.SyncStatus.HasFlag(DataSyncStatus.IsReference));
	}

	/// <summary>
	/// Full-text matches on name, display name, description and uuid (FTS_Device columns 0-3), best
	/// rank first; no fragments match nothing.
	/// </summary>
	private IQueryable<DirectDeviceMatch> GetMatchingDevices(DbContext dc, IReadOnlyList<string> fragments, int count) {
		return MatchingRows(dc.Set<FTS_Device>())
			.Join(SearchableDevices(dc), fts => fts.RowId, device => device.Id, (fts, device) => fts)
			.OrderByDescending(fts => fts.Rank)
			.Take(count)
			.Select(fts => new DirectDeviceMatch(
				fts.RowId,
				fts.Rank,
				DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
				DataContext.Snippet(fts.Match, "1", "<b>", "</b>", "...", HighlightSize),
				DataContext.Snippet(fts.Match, "2", "<b>", "</b>", "...", HighlightSize),
				DataContext.Snippet(fts.Match, "3", "<b>", "</b>", "...", HighlightSize),
				DataContext.Snippet(fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize),
				DataContext.Snippet(fts.Match, "1", string.Empty, string.Empty, string.Empty, SnippetSize),
				DataContext.Snippet(fts.Match, "2", string.Empty, string.Empty, string.Empty, SnippetSize),
				DataContext.Snippet(fts.Match, "3", string.Empty, string.Empty, string.Empty, SnippetSize)));
	}

	/// <summary>
	/// Devices whose type name matches, each with its type's rank and snippets.
	/// </summary>
	private IQueryable<RelatedDeviceResult> GetMatchingTypesForDevices(DbContext dc, IReadOnlyList<string> fragments, int count) {
		return MatchingRows(dc.Set<FTS_DeviceType>())
			.Join(SearchableDevices(dc).Where(device => device.TypeId.HasValue), fts => fts.RowId, device => device.TypeId!.Value, (fts, device) => new { fts, device.Id })
			.OrderByDescending(it => it.fts.Rank)
			.Take(count)
			.Select(it => new RelatedDeviceResult(
				it.Id,
				it.fts.Rank,
				DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
				DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize),
				null));
	}

	/// <summary>
	/// Devices whose asset matches on name, tag or serial number (FTS_Asset columns 0-2).
	/// </summary>
	private IQueryable<AssetDeviceResult> GetMatchingAssetsForDevices(DbContext dc, IReadOnlyList<string> fragments, int count) {
		string columnSearchQuery = GetSearchQueryForColumns(["name", "tag", "serialNum"]);
		return MatchingRows(dc.Set<FTS_Asset>(), columnSearchQuery)
			.Join(SearchableDevices(dc).Where(device => device.AssetId.HasValue), fts => fts.RowId, device => device.AssetId!.Value, (fts, device) => new { fts, device.Id })
			.OrderBy(it => it.fts.Rank)
			.Take(count)
			.Select(it => new AssetDeviceResult(
				it.Id,
				it.fts.Rank,
				DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
				DataContext.Snippet(it.fts.Match, "1", "<b>", "</b>", "...", HighlightSize),
				DataContext.Snippet(it.fts.Match, "2", "<b>", "</b>", "...", HighlightSize),
				DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize),
				DataContext.Snippet(it.fts.Match, "1", string.Empty, string.Empty, string.Empty, SnippetSize),
				DataContext.Snippet(it.fts.Match, "2", string.Empty, string.Empty, string.Empty, SnippetSize)));
	}

	private IQueryable<AttributeDeviceMatch> GetMatchingStringCustomFieldsForDevices(DbContext dc, IReadOnlyList<string> fragments, int count) {
		return GetMatchingCustomFieldsForDevices(dc.Set<FTS_DeviceAttributeString>(), dc.Set<DeviceAttributeString>(), fragments, count);
	}

	private IQueryable<AttributeDeviceMatch> GetMatchingDoubleCustomFieldsForDevices(DbContext dc, IReadOnlyList<string> fragments, int count) {
		return GetMatchingCustomFieldsForDevices(dc.Set<FTS_DeviceAttributeDouble>(), dc.Set<DeviceAttributeDouble>(), fragments, count);
	}

	private IQueryable<AttributeDeviceMatch> GetMatchingLongCustomFieldsForDevices(DbContext dc, IReadOnlyList<string> fragments, int count) {
		return GetMatchingCustomFieldsForDevices(dc.Set<FTS_DeviceAttributeLong>(), dc.Set<DeviceAttributeLong>(), fragments, count);
	}

	private IQueryable<AttributeDeviceMatch> GetMatchingFileCustomFieldsForDevices(DbContext dc, IReadOnlyList<string> fragments, int count) {
		// DeviceAttributeFile is no IDeviceAttribute, so its rows are read as GetMatchingDevicesAction.FileFieldsProcess.cs reads them.
		return MatchingRows(dc.Set<FTS_EavFile>())
			.Join(dc.Set<DeviceAttributeFile>().Where(field => field.DeviceId != null && field.AttributeId != null), fts => fts.RowId, field => field.Id, (fts, field) => new { fts, field })
			.OrderByDescending(it => it.fts.Rank)
			.Take(count)
			.Select(it => new AttributeDeviceMatch(
				it.field.DeviceId!.Value,
				it.field.AttributeId!.Value,
				it.fts.Rank,
				DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
				DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)));
	}

	/// <summary>
	/// Field rows whose value matches (column 0 of the field's full-text table), with device and
	/// attribute ids; rows lacking either are dropped.
	/// </summary>
	private IQueryable<AttributeDeviceMatch> GetMatchingCustomFieldsForDevices<TFts, TField>(IQueryable<TFts> ftsRows, IQueryable<TField> fields, IReadOnlyList<string> fragments, int count)
		where TFts : FTS_EntityBase
		where TField : EntityWithId, IDeviceAttribute {
		return MatchingRows(ftsRows)
			.Join(fields.Where(field => field.DeviceId != null && field.AttributeId != null), fts => fts.RowId, field => field.Id, (fts, field) => new { fts, field })
			.OrderByDescending(it => it.fts.Rank)
			.Take(count)
			.Select(it => new AttributeDeviceMatch(
				it.field.DeviceId!.Value,
				it.field.AttributeId!.Value,
				it.fts.Rank,
				DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
				DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)));
	}

	/// <summary>
	/// Devices whose update description matches, each with the update's rank and snippets.
	/// </summary>
	private IQueryable<RelatedDeviceResult> GetMatchingUpdatesForDevices(DbContext dc, IReadOnlyList<string> fragments, int count) {
		return MatchingRows(dc.Set<FTS_EntityUpdate>())
			.Join(dc.Set<Data.Entities.DeviceUpdate>().Where(update => update.DeviceId.HasValue), fts => fts.RowId, update => update.Id, (fts, update) => new { fts, update.DeviceId })
			.OrderByDescending(it => it.fts.Rank)
			.Take(count)
			.Select(it => new RelatedDeviceResult(
				it.DeviceId!.Value,
				it.fts.Rank,
				DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
				DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize),
				null));
	}

	/// <summary>
	/// Devices not yet excluded whose display name, name or uuid holds every fragment as a
	/// substring, by id; empty when CanSearchSubstrings says no.
	/// </summary>
	private IQueryable<RelatedDeviceResult> GetDevicesBySubstringSearch(DbContext dc, IReadOnlyList<string> fragments, int count, ISet<long> excludedIds) {
		IReadOnlyCollection<long> boundedExclusions = LimitExcludedIds(excludedIds);
		IQueryable<Device> query = SearchableDevices(dc).Where(device => !boundedExclusions.Contains(device.Id));
		foreach (string pattern in SubstringPatterns) {
			query = query.Where(device =>
				EF.Functions.Like(device.DisplayName, pattern, LikeEscapeCharacter) ||
				EF.Functions.Like(device.Name, pattern, LikeEscapeCharacter) ||
				EF.Functions.Like(device.Uuid, pattern, LikeEscapeCharacter));
		}

		return query
			.OrderBy(device => device.Id)
			.Take(CanSearchSubstrings(count) ? count : 0)
			.Select(device => new RelatedDeviceResult(device.Id, null, null, null, null));
	}

	private sealed partial record DirectDeviceMatch(
		long DeviceId,
		double? Rank,
		string? NameMatch,
		string? DisplayNameMatch,
		string? DescriptionMatch,
		string? UuidMatch,
		string? NameSnippet,
		string? DisplayNameSnippet,
		string? DescriptionSnippet,
		string? UuidSnippet
	) : IDeviceMatch;
}
