/*
 * Builds a memory-cache factory that loads the enabled non-reference priorities used by service
 * requests matching the category filters and contract ids, with one entry per priority id.
 * Contract ids are split into chunks, one query runs per chunk, and the results are merged into a
 * single dictionary. With no contract ids, one query runs that keeps only priorities of active,
 * enabled contracts with a name.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseCaseListViewModel<TParameter> : 
	ScreenViewModelWithContractFilter<TParameter>,
	IViewModelWithEntityDetails, IInfiniteScrollLoader, IExportableListViewModel
		where TParameter : BaseCaseListParameter, new()
{
	static Func<ICacheEntry, Task<List<Priority>>> PrimeLegacyPriorityMaps(Microsoft.EntityFrameworkCore.DbContext dc, 
		ICollection<long>? contractIds, ICollection<MaintenanceCategoryType>? categoryTypes,
		ICollection<long>? includedSrCategoryIds, ICollection<long>? excludedSrCategoryIds, CancellationToken ct)
	{
		return async entry =>
		{
			entry.WithProlongedExpiration();

			var cachedLegacyPriorities = new Dictionary<long, Priority>();
			// Total size of the other IN-lists, handed to the chunker with the contract ids; e.g.
			// 2 category types, 3 included and 1 excluded id give 6.
			var inClausesCount = (categoryTypes?.Count ?? 0) + (includedSrCategoryIds?.Count ?? 0) + (excludedSrCategoryIds?.Count ?? 0);
			// Null or empty contract ids yield one empty chunk, so the loop still runs once and
			// takes the active-contract branch below.
			var contractIdChunks = (contractIds is { Count: > 0 }
				? SqliteParameterChunker.Chunk(contractIds, inClausesCount)
				: [[]]);
			
			foreach (var contractIdChunk in contractIdChunks)
			{
				// Checked before each chunk's query, so cancellation stops work between database
				// round trips.
				ct.ThrowIfCancellationRequested();
						
				var relevantSrSet = dc.Set<SR>();
				var relevantSrCategorySet = dc.Set<SRCategory>();

				// For these properties, a pre-query to the list of SrCategories to be considered is possible
				var matchingSrCategoryIdQuery = relevantSrCategorySet
					.Where(it => categoryTypes == null || categoryTypes.Count == 0 ||
						(it.Type != null && categoryTypes.Contains(it.Type.Value)))
					.Where(it => includedSrCategoryIds == null || includedSrCategoryIds.Count == 0 ||
						includedSrCategoryIds.Contains(it.Id))
					.Where(it => excludedSrCategoryIds == null || excludedSrCategoryIds.Count == 0 ||
						!excludedSrCategoryIds.Contains(it.Id));
						
				var filteredSrQuery = (from sr in relevantSrSet 
						join category in matchingSrCategoryIdQuery on sr.CategoryId equals category.Id
						select sr)
					.Where(it => contractIdChunk.Count == 0 || (it.ContractId != null && contractIdChunk.Contains(it.ContractId.Value)));

				var legacyPriorityMapQuery = dc.Set<Priority>().NonRefOnly()
					.Where(it => !it.Disabled);
				
				var priorityQuery = (from sr in filteredSrQuery 
						join priority in legacyPriorityMapQuery
							on sr.PriorityId equals priority.Id 
						select priority);
				// A non-empty chunk also requires the priority's own contract to be in the chunk,
				// not only the service request's.
				if (contractIdChunk.Count > 0)
					priorityQuery = priorityQuery.Where(it => 
						(it.ContractId != null) 
						&& contractIdChunk.Contains(it.ContractId.Value!));
				else
					priorityQuery = priorityQuery.Where(it => 
						!string.IsNullOrWhiteSpace(it.Contract!.Name)
						&& (int?)it.Contract!.Status == (int?)ContractStatus.Active
						&& !it.Contract!.Disabled);

				foreach (var priority in await priorityQuery.AsNoTracking().ToListAsync(ct))
				{
					// TryAdd keeps the first copy when several chunks return the same priority id.
					cachedLegacyPriorities.TryAdd(priority.Id, priority);
				}
			}
			return cachedLegacyPriorities.Values.ToList();
		};
	}
}
