/*
 * Looks up, for one device type, the device task templates and task set templates tied to a given
 * set of contracts, and the ids of device types whose class is Link or LinkPoint. Each query runs
 * inside SessionMemoryCache.Default.GetOrCreateAsync, so the database is queried only when the key
 * is absent. Keys come from the private key helpers at the end, built from the method name, the
 * device type id and the sorted contract ids. Template lookups join each template table to its
 * device-type link table filtered by id, then keep templates whose nullable ContractId is in the
 * supplied set. The id-only variants query one chunk of contracts at a time and merge the results
 * into one set.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Queries;


public static class DeviceTypeQueries {

	/// <summary>
	/// Members in this block are called as extension methods on any DbContext, for example
	/// dc.GetDeviceTaskTemplatesAsync(5, contractIds).
	/// </summary>
	extension(DbContext dc) {
		
		public Task<List<DeviceTaskTemplate>> GetDeviceTaskTemplatesAsync(long id,
																		ICollection<long> contractIds,
																		CancellationToken ct = default) =>
			SessionMemoryCache.Default.GetOrCreateAsync(GetDeviceTaskTemplatesCacheKey(id, contractIds),
				entry => {
					entry.WithProlongedExpiration();
					// An empty contract set returns an empty list without querying, and that empty
					// list is still cached under its key.
					if (contractIds.Count == 0) return Task.FromResult(new List<DeviceTaskTemplate>());
					// Rows come back untracked, but a template matched by more than one link row
					// is materialized as one shared instance.
					return (from deviceTaskTemplate in dc.Set<DeviceTaskTemplate>()
							join deviceType in dc.Set<DeviceTaskTemplateDeviceType>().Where(it => it.DeviceTypeId == id)
								on deviceTaskTemplate.Id equals deviceType.DeviceTaskTemplateId
							where deviceTaskTemplate.ContractId.HasValue && 
								  contractIds.Contains(deviceTaskTemplate.ContractId.Value)
							select deviceTaskTemplate)
						.AsNoTrackingWithIdentityResolution()
						.ToListAsync(ct);
				});
		
		public Task<HashSet<long>> GetDeviceTaskTemplateIdsAsync(long id,
																	ISet<long> contractIds,
																	CancellationToken ct = default) =>
			SessionMemoryCache.Default.GetOrCreateAsync(GetDeviceTaskTemplateIdsCacheKey(id, contractIds),
				async entry => {
					entry.WithProlongedExpiration();
					// An empty set is cached as an empty result without touching the database.
					if (contractIds.Count == 0) return [ ];
					var deviceTaskTemplateIds = new HashSet<long>();
					// Each query carries only one chunk's contract ids, and the results are
					// unioned. An id found in several chunks is kept once. Cancellation is checked
					// before every round trip.
					foreach (var contractIdChunk in contractIds.Chunk()) {
						ct.ThrowIfCancellationRequested();
						deviceTaskTemplateIds.UnionWith(await (from deviceTaskTemplate in dc.Set<DeviceTaskTemplate>()
															   join deviceType in dc.Set<DeviceTaskTemplateDeviceType>().Where(it => it.DeviceTypeId == id)
																   on deviceTaskTemplate.Id equals deviceType.DeviceTaskTemplateId
															   where deviceTaskTemplate.ContractId.HasValue && 
																	 contractIdChunk.Contains(deviceTaskTemplate.ContractId.Value)
															   select deviceTaskTemplate.Id)
														.ToHashSetAsync(ct));
					}

					return deviceTaskTemplateIds;
				});

		public Task<List<DeviceTaskSetTemplate>> GetDeviceTaskSetTemplatesAsync(long id,
																				ICollection<long> contractIds,
																				CancellationToken ct = default) =>
			SessionMemoryCache.Default.GetOrCreateAsync(GetDeviceTaskSetTemplatesCacheKey(id, contractIds),
				entry => {
					entry.WithProlongedExpiration();
					// Same empty-set shortcut as the task templates: no query, and the empty list
					// is cached.
					if (contractIds.Count == 0) return Task.FromResult(new List<DeviceTaskSetTemplate>());
					return (from taskSetTemplate in dc.Set<DeviceTaskSetTemplate>()
							join deviceType in dc.Set<DeviceTaskSetTemplateDeviceType>().Where(it => it.DeviceTypeId == id)
								on taskSetTemplate.Id equals deviceType.DeviceTaskSetTemplateId
							where taskSetTemplate.ContractId.HasValue && 
								  contractIds.Contains(taskSetTemplate.ContractId.Value)
							select taskSetTemplate)
						.AsNoTrackingWithIdentityResolution()
						.ToListAsync(ct);
				});

		public Task<HashSet<long>> GetDeviceTaskSetTemplateIdsAsync(long id,
																	ISet<long> contractIds,
																	CancellationToken ct = default) =>
			SessionMemoryCache.Default.GetOrCreateAsync(GetDeviceTaskSetTemplateIdsCacheKey(id, contractIds),
				async entry => {
					entry.WithProlongedExpiration();
					if (contractIds.Count == 0) return [ ];
					var deviceTaskSetTemplateIds = new HashSet<long>();
					// Same chunked union as the task template ids, applied to task set templates
					// and their device-type link table.
					foreach (var contractIdChunk in contractIds.Chunk()) {
						ct.ThrowIfCancellationRequested();
						deviceTaskSetTemplateIds.UnionWith(await (from taskSetTemplate in dc.Set<DeviceTaskSetTemplate>()
																  join deviceType in dc.Set<DeviceTaskSetTemplateDeviceType>().Where(it => it.DeviceTypeId == id)
																	  on taskSetTemplate.Id equals deviceType.DeviceTaskSetTemplateId
																  where taskSetTemplate.ContractId.HasValue && 
																		contractIdChunk.Contains(taskSetTemplate.ContractId.Value)
																  select taskSetTemplate.Id)
																  .ToHashSetAsync(ct));
					}

					return deviceTaskSetTemplateIds;
				});
	}

	/// <summary>
	/// The key has no parameters, so one cached set of Link device type ids serves every call of
	/// this method.
	/// </summary>
	public static Task<HashSet<long>> GetLinkDeviceTypeIdsAsync(this DbContext dc, CancellationToken ct = default) =>
		SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(typeof(DeviceTypeQueries), nameof(GetLinkDeviceTypeIdsAsync)),
			entry => {
				entry.WithProlongedExpiration();
				return dc.Set<DeviceType>().Where(deviceType => deviceType.DeviceClass == DeviceClass.Link)
					.Select(deviceType => deviceType.Id)
					.ToHashSetAsync(ct);
			});

	/// <summary>
	/// Same as the Link lookup, but for device types whose class is LinkPoint, under its own key.
	/// </summary>
	public static Task<HashSet<long>> GetLinkPointDeviceTypeIdsAsync(this DbContext dc, CancellationToken ct = default) =>
		SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(typeof(DeviceTypeQueries), nameof(GetLinkPointDeviceTypeIdsAsync)),
			entry => {
				entry.WithProlongedExpiration();
				return dc.Set<DeviceType>().Where(deviceType => deviceType.DeviceClass == DeviceClass.LinkPoint)
					.Select(deviceType => deviceType.Id)
					.ToHashSetAsync(ct);
			});

	/// <summary>
	/// Contract ids are sorted before joining with ':', so {7, 3} and {3, 7} both yield "3:7" and
	/// share one entry. An empty set yields an empty part.
	/// </summary>
	static string GetDeviceTaskTemplatesCacheKey(long id, IEnumerable<long> contractIds) =>
		CacheKey.For(typeof(DeviceTypeQueries), nameof(GetDeviceTaskTemplatesAsync),
			id, string.Join(':', contractIds.OrderBy(it => it)));

	/// <summary>
	/// Same key shape as the previous helper, but named after the id method, so cached id sets
	/// never collide with cached entity lists.
	/// </summary>
	static string GetDeviceTaskTemplateIdsCacheKey(long id, IEnumerable<long> contractIds) =>
		CacheKey.For(typeof(DeviceTypeQueries), nameof(GetDeviceTaskTemplateIdsAsync),
			id, string.Join(':', contractIds.OrderBy(it => it)));

	static string GetDeviceTaskSetTemplatesCacheKey(long id, IEnumerable<long> contractIds) =>
		CacheKey.For(typeof(DeviceTypeQueries), nameof(GetDeviceTaskSetTemplatesAsync),
			id, string.Join(':', contractIds.OrderBy(it => it)));

	static string GetDeviceTaskSetTemplateIdsCacheKey(long id, IEnumerable<long> contractIds) =>
		CacheKey.For(typeof(DeviceTypeQueries), nameof(GetDeviceTaskSetTemplateIdsAsync),
			id, string.Join(':', contractIds.OrderBy(it => it)));

}
