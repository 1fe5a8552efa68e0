/*
 * Finds which device task templates and task set templates apply to given device type and contract
 * IDs, then loads those templates and the task rule links that point at task set templates.
 * Callers get template IDs from GetTaskTemplateIdsAsync or GetTaskSetTemplateIdsAsync and pass
 * them to the loaders. Each method caches its result in a per-session memory cache, keyed by the
 * sorted, colon-joined IDs. On a cache miss, it runs chunked queries and merges their results in
 * memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace LordaLin.Imms.Actions;

public sealed partial class GetDeviceBulkActionModelAction
	: BaseAction, IDataAction<DeviceBulkActionModel>
{
	/// <summary>
	/// Returns distinct IDs of task templates that are linked to any given device type and whose
	/// contract is one of the given contracts. Sorting before joining gives inputs {3,1} and {1,3}
	/// the same key part "1:3". Duplicates are kept, so {1,1,3} becomes "1:1:3" and gets a separate
	/// entry.
	/// </summary>
	private static Task<List<long>> GetTaskTemplateIdsAsync(
		DbContext? dc,
		ICollection<long> typeIds,
		ICollection<long> contractIds,
		CancellationToken ct = default
	) => CacheExtensions.GetOrCreateAsync(
		SessionMemoryCache.Default,
		CacheKey.For(
			typeof(GetDeviceBulkActionModelAction),
			nameof(GetTaskTemplateIdsAsync),
			string.Join(':', typeIds.OrderBy(it => it)),
			string.Join(':', contractIds.OrderBy(it => it))
		),
		async (entry) =>
		{
			entry.WithProlongedExpiration();
			// A set is needed because one template can match several type/contract chunk pairs,
			// and each query's Distinct only removes duplicates within that query.
			var taskTemplateIds = new HashSet<long>();
			var contractIdChunks = contractIds.Chunk().ToList();
			// The largest contract chunk size is passed to the type chunker. The guard gives 0
			// when there are no contract IDs, because Max on an empty sequence throws.
			var contractIdChunkCount = contractIdChunks.Count == 0
				? 0
				: contractIdChunks.Max(it => it.Count);
			// Each type chunk is paired with each contract chunk, so together the queries cover
			// the full cross product. The contract chunks are sized again for each type chunk's
			// count.
			foreach (var typeIdChunk in SqliteParameterChunker.Chunk(typeIds, contractIdChunkCount))
			{
				foreach (var contractIdChunk in SqliteParameterChunker.Chunk(contractIds, typeIdChunk.Count))
				{
					// Checked before each chunk-pair query, so cancellation takes effect between
					// queries.
					ct.ThrowIfCancellationRequested();
					taskTemplateIds.UnionWith(
						await dc.Set<DeviceTaskTemplateDeviceType>()
							.Where(it => it.DeviceTypeId.HasValue
									&& typeIdChunk.Contains(it.DeviceTypeId.Value)
									&& it.DeviceTaskTemplate.ContractId.HasValue
									&& contractIdChunk.Contains(it.DeviceTaskTemplate.ContractId.Value)
							)
							.Select(it => it.DeviceTaskTemplate.Id)
							.Distinct()
							.ToListAsync(ct)
					);
				}
			}
			// The set's enumeration order is not defined, so the returned IDs come in no
			// particular order.
			return taskTemplateIds.ToList();
		}
	);
	/// <summary>
	/// Loads full task templates for the given IDs, with device type links, contract and EAV
	/// includes, one query per ID chunk. The chunk results are concatenated.
	/// </summary>
	private static Task<List<DeviceTaskTemplate>> GetTaskTemplatesAsync(
		DbContext? dc,
		ICollection<long> taskTemplateIds,
		CancellationToken ct = default
	) => CacheExtensions.GetOrCreateAsync(
		SessionMemoryCache.Default,
		CacheKey.For(
			typeof(GetDeviceBulkActionModelAction),
			nameof(GetTaskTemplatesAsync),
			string.Join(':', taskTemplateIds.OrderBy(it => it))
		),
		async (entry) =>
		{
			entry.WithProlongedExpiration();
			var taskTemplates = new List<DeviceTaskTemplate>();
			foreach (var taskTemplateIdChunk in taskTemplateIds.Chunk())
			{
				ct.ThrowIfCancellationRequested();
				// No-tracking with identity resolution makes rows in one chunk query that share a
				// contract reuse one instance. Separate chunk queries still create their own
				// instances.
				taskTemplates.AddRange(
					await dc.Set<DeviceTaskTemplate>()
						.Include(it => it.DeviceTypes)
							.ThenInclude(it => it.DeviceType)
						.Include(it => it.Contract)
						.Include(it => it.EavIncludes)
							.ThenInclude(it => it.Attribute)
						.Where(it => taskTemplateIdChunk.Contains(it.Id))
						.AsNoTrackingWithIdentityResolution()
						.ToListAsync(ct)
				);
			}
			return taskTemplates;
		}
	);
	/// <summary>
	/// Uses the same cross-chunked lookup as GetTaskTemplateIdsAsync, but over task set template
	/// device type links.
	/// </summary>
	private static Task<List<long>> GetTaskSetTemplateIdsAsync(
		DbContext? dc,
		ICollection<long> typeIds,
		ICollection<long> contractIds,
		CancellationToken ct = default
	) => CacheExtensions.GetOrCreateAsync(
		SessionMemoryCache.Default,
		CacheKey.For(
			typeof(GetDeviceBulkActionModelAction),
			nameof(GetTaskSetTemplateIdsAsync),
			string.Join(':', typeIds.OrderBy(it => it)),
			string.Join(':', contractIds.OrderBy(it => it))
		),
		async (entry) =>
		{
			entry.WithProlongedExpiration();
			var taskSetTemplateIds = new HashSet<long>();
			var contractIdChunks = contractIds.Chunk().ToList();
			var contractIdChunkCount = contractIdChunks.Count == 0
				? 0
				: contractIdChunks.Max(it => it.Count);
			foreach (var typeIdChunk in SqliteParameterChunker.Chunk(typeIds, contractIdChunkCount))
			{
				foreach (var contractIdChunk in SqliteParameterChunker.Chunk(contractIds, typeIdChunk.Count))
				{
					ct.ThrowIfCancellationRequested();
					taskSetTemplateIds.UnionWith(
						await dc.Set<DeviceTaskSetTemplateDeviceType>()
							.Where(it => it.DeviceTypeId.HasValue
									&& typeIdChunk.Contains(it.DeviceTypeId.Value)
									&& it.DeviceTaskSetTemplate.ContractId.HasValue
									&& contractIdChunk.Contains(it.DeviceTaskSetTemplate.ContractId.Value)
							)
							.Select(it => it.DeviceTaskSetTemplate.Id)
							.Distinct()
							.ToListAsync(ct)
					);
				}
			}
			return taskSetTemplateIds.ToList();
		}
	);
	/// <summary>
	/// Loads task set templates with device type links and contract, chunked by ID. Unlike the task
	/// template loader, it loads no EAV includes.
	/// </summary>
	private static Task<List<DeviceTaskSetTemplate>> GetTaskSetTemplatesAsync(
		DbContext? dc,
		ICollection<long> taskSetTemplateIds,
		CancellationToken ct = default
	) => CacheExtensions.GetOrCreateAsync(
		SessionMemoryCache.Default,
		CacheKey.For(
			typeof(GetDeviceBulkActionModelAction),
			nameof(GetTaskSetTemplatesAsync),
			string.Join(':', taskSetTemplateIds.OrderBy(it => it))
		),
		async (entry) =>
		{
			entry.WithProlongedExpiration();
			var taskSetTemplates = new List<DeviceTaskSetTemplate>();
			foreach (var taskSetTemplateIdChunk in taskSetTemplateIds.Chunk())
			{
				ct.ThrowIfCancellationRequested();
				taskSetTemplates.AddRange(
					await dc.Set<DeviceTaskSetTemplate>()
						.Include(it => it.DeviceTypes)
							.ThenInclude(it => it.DeviceType)
						.Include(it => it.Contract)
						.Where(it => taskSetTemplateIdChunk.Contains(it.Id))
						.AsNoTrackingWithIdentityResolution()
						.ToListAsync(ct)
				);
			}
			return taskSetTemplates;
		}
	);
	/// <summary>
	/// Loads task rule device type links that point at the given task set templates, including each
	/// link's device type rule and its task rule. Rows with no task set template ID are dropped by
	/// the HasValue check.
	/// </summary>
	private static Task<List<SRTaskRuleDeviceTypeTaskSetTemplate>> GetTaskRuleDeviceTypeTaskSetTemplateAsync(
		DbContext? dc,
		ICollection<long> taskSetTemplateIds,
		CancellationToken ct = default
	) => CacheExtensions.GetOrCreateAsync(
		SessionMemoryCache.Default,
		CacheKey.For(
			typeof(GetDeviceBulkActionModelAction),
			nameof(GetTaskRuleDeviceTypeTaskSetTemplateAsync),
			string.Join(':', taskSetTemplateIds.OrderBy(it => it))
		),
		async (entry) =>
		{
			entry.WithProlongedExpiration();
			var taskRuleDeviceTypeTaskSetTemplates = new List<SRTaskRuleDeviceTypeTaskSetTemplate>();
			foreach (var taskSetTemplateIdChunk in taskSetTemplateIds.Chunk())
			{
				ct.ThrowIfCancellationRequested();
				taskRuleDeviceTypeTaskSetTemplates.AddRange(
					await dc.Set<SRTaskRuleDeviceTypeTaskSetTemplate>()
						.Include(it => it.SrTaskRuleDeviceType.SrTaskRule)
						.Where(it => it.TaskSetTemplateId.HasValue
								&& taskSetTemplateIdChunk.Contains(it.TaskSetTemplateId.Value)
						)
						.AsNoTrackingWithIdentityResolution()
						.ToListAsync(ct)
				);
			}
			return taskRuleDeviceTypeTaskSetTemplates;
		}
	);
	/// <summary>
	/// Per-device counterpart of the device type variant, including the device rule and its task
	/// rule.
	/// </summary>
	private static Task<List<SRTaskRuleDeviceTaskSetTemplate>> GetTaskRuleDeviceTaskSetTemplateAsync(
		DbContext? dc,
		ICollection<long> taskSetTemplateIds,
		CancellationToken ct = default
	) => CacheExtensions.GetOrCreateAsync(
		SessionMemoryCache.Default,
		CacheKey.For(
			typeof(GetDeviceBulkActionModelAction),
			nameof(GetTaskRuleDeviceTaskSetTemplateAsync),
			string.Join(':', taskSetTemplateIds.OrderBy(it => it))
		),
		async (entry) =>
		{
			entry.WithProlongedExpiration();
			var taskRuleDeviceTaskSetTemplates = new List<SRTaskRuleDeviceTaskSetTemplate>();
			foreach (var taskSetTemplateIdChunk in taskSetTemplateIds.Chunk())
			{
				ct.ThrowIfCancellationRequested();
				taskRuleDeviceTaskSetTemplates.AddRange(
					await dc.Set<SRTaskRuleDeviceTaskSetTemplate>()
						.Include(it => it.SrTaskRuleDevice.SrTaskRule)
						.Where(it => it.TaskSetTemplateId.HasValue
								&& taskSetTemplateIdChunk.Contains(it.TaskSetTemplateId.Value)
						)
						.AsNoTrackingWithIdentityResolution()
						.ToListAsync(ct)
				);
			}
			return taskRuleDeviceTaskSetTemplates;
		}
	);
}
