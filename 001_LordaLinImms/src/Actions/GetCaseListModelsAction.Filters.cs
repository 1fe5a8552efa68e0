/*
 * Narrows case list queries by the action's selections: each filter takes an IQueryable and
 * returns it with zero or more Where clauses, so callers can chain them, as
 * GenerateCaseExportableQueryAsync does for export rows. Several filters come in pairs, one
 * generic over case list query models and one over SR entities. When a temp table scope is set,
 * its selection is matched through a raw SQL subquery instead of an in-list of ids. After the
 * export query runs, PopulateExportableDetailsAsync loads each row's case in chunks to fill fields
 * the query model lacks.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.QueryModels;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Actions
{
    public sealed partial class GetCaseListModelsAction: IDataAction<CaseListDataModel>, IPageable
    {
        /// <summary>
        /// A null set means no system filter applies, so the query passes through. An empty set
        /// means nothing matched, and Where(_ =&gt; false) returns no rows while keeping the query
        /// composable. When selectedSrScope is set, matching goes through its temp table, and only
        /// the set's count is read here, not its ids.
        /// </summary>
        private IQueryable<T> AddQueryModelIdsFilterIfNeeded<T>(DataContext dc, HashSet<long> filteredSrIds, IQueryable<T> q) where T : CaseListQueryModel
        {
            if (filteredSrIds is null)
            {
                return q;
            }

            if (filteredSrIds.Count == 0)
            {
                return q.Where(_ => false);
            }

            if (selectedSrScope is not null)
            {
                var selectedSrs = GetSelectedSrsByTempTable(dc, selectedSrScope);

                return q.Where(
                    model => selectedSrs.Any(sr => sr.Id == model.SrId));
            }


            return q.Where(model => filteredSrIds.Contains(model.SrId));
        }

        /// <summary>
        /// Follows the same null, empty and scope rules as AddQueryModelIdsFilterIfNeeded, but
        /// matches SR entities by Id rather than query models by SrId.
        /// </summary>
        private IQueryable<SR> AddSrIdsFilterIfNeeded(DataContext dc, HashSet<long> filteredSrIds, IQueryable<SR> q)
        {
            if (filteredSrIds is null)
            {
                return q;
            }

            if (filteredSrIds.Count == 0)
            {
                return q.Where(_ => false);
            }

            if (selectedSrScope is not null)
            {
                var selectedSrs = GetSelectedSrsByTempTable(dc, selectedSrScope);

                return q.Where(
                    sr => selectedSrs.Any(selectedSr => selectedSr.Id == sr.Id));
            }

            return q.Where(sr => filteredSrIds.Contains(sr.Id));
        }

        private async Task<IQueryable<CaseListExportableQueryModel>> GenerateCaseExportableQueryAsync(DataContext dc, CancellationToken ct)
        {
            // With no systems selected the set is null, so the export holds the cases the list shows.
            var systemSrIds = await GetSrIdsForSelectedSystemsAsync(dc, ct);

            // Each filter adds AND conditions, so the order of these calls doesn't change which
            // rows match.
            var v = AddQueryModelIdsFilterIfNeeded(dc, systemSrIds, dc.Set<CaseListExportableQueryModel>());

            v = AddCategoryTypesFilterIfNeeded(v);
            v = AddQueryModelSrCategoryIdScopeFilterIfNeeded(v);
            v = AddCaseIdsFilterIfNeeded(v);
            v = AddQueryModelContractIdsFilterIfNeeded(dc, v);

            return v;
        }

        /// <summary>
        /// Fills the export rows' devices, assignees, place address and custom fields, which the
        /// query model's SQL doesn't give, from their cases as the entity export reads them.
        /// </summary>
        internal static async Task PopulateExportableDetailsAsync(DataContext dc, CaseListExportableQueryModel[] models, CancellationToken ct)
        {
            // Ids pass through SqliteParameterChunker in chunks, and each chunk's Contains becomes
            // its own query rather than one list of every id.
            foreach (var srIdChunk in SqliteParameterChunker.Chunk(models.Select(model => model.SrId)))
            {
                // AsSplitQuery loads each included collection in a separate SQL statement, which
                // avoids multiplying rows across devices and assignees in one join. AsNoTracking
                // fits because the entities are only read.
                var cases = await dc.Set<SR>().AsNoTracking()
                    .Include(sr => sr.Location)
                    .Include(sr => sr.Assigned).ThenInclude(assignee => assignee.User)
                    .Include(sr => sr.Devices).ThenInclude(issue => issue.Device)
                    .GetCustomFieldValues()
                    .Where(sr => srIdChunk.Contains(sr.Id))
                    .AsSplitQuery()
                    .ToDictionaryAsync(sr => sr.Id, ct);

                foreach (var model in models.Where(model => srIdChunk.Contains(model.SrId)))
                {
                    // The indexer throws KeyNotFoundException if no case was loaded for a model's
                    // SrId. If a model's SrId appears more than once in the array, each copy is
                    // filled from the same case.
                    var @case = cases[model.SrId];
                    model.SrDevices = @case.GetDevices().Select(device => device.ResolveName).ToList();
                    model.Assignees = @case.GetAssignees().Select(user => user.FullName).ToList();
                    model.LocationPlaceAddress = @case.Location?.Address?.PlaceAddress;
                    model.CustomFields = @case.GetCustomFieldValues();
                }
            }
        }

        private IQueryable<T> AddCategoryTypesFilterIfNeeded<T>(IQueryable<T> q) where T : CaseListQueryModel
        {
            if (CategoryTypes.Count == 0)
            {
                return q;
            }

            // While a type filter is active, models whose category has no type are dropped.
            return q.Where(model => model.Category.Type.HasValue && CategoryTypes.Contains(model.Category.Type.Value));
        }

        private IQueryable<T> AddQueryModelSrCategoryIdScopeFilterIfNeeded<T>(IQueryable<T> q) where T : CaseListQueryModel
        {
            // Both filters can apply at once. For example, with included {1,2} and excluded {2},
            // category 1 passes, category 2 is dropped, and a null category is dropped by the
            // include step, though the exclude step alone would keep it.
            if (IncludedSrCategoryIds.Count > 0)
            {
                q = q.Where(model => model.CategoryId.HasValue && IncludedSrCategoryIds.Contains(model.CategoryId.Value));
            }

            if (ExcludedSrCategoryIds.Count > 0)
            {
                q = q.Where(model => !model.CategoryId.HasValue || !ExcludedSrCategoryIds.Contains(model.CategoryId.Value));
            }

            return q;
        }

        private IQueryable<T> AddCaseIdsFilterIfNeeded<T>(IQueryable<T> q) where T : CaseListQueryModel
        {
            if (CaseIds.Count == 0)
            {
                return q;
            }

            return q.Where(model => CaseIds.Contains(model.SrId));
        }

        private IQueryable<SR> AddCaseIdsFilterIfNeeded(IQueryable<SR> q)
        {
            if (CaseIds.Count == 0)
            {
                return q;
            }

            return q.Where(sr => CaseIds.Contains(sr.Id));
        }

        private IQueryable<SR> AddSrCategoryIdScopeFilterIfNeeded(IQueryable<SR> q)
        {
            if (IncludedSrCategoryIds.Count > 0)
            {
                q = q.Where(sr => sr.CategoryId.HasValue && IncludedSrCategoryIds.Contains(sr.CategoryId.Value));
            }

            if (ExcludedSrCategoryIds.Count > 0)
            {
                q = q.Where(sr => !sr.CategoryId.HasValue || !ExcludedSrCategoryIds.Contains(sr.CategoryId.Value));
            }

            return q;
        }

        /// <summary>
        /// Keeps categories with at least one SrMachines link whose contract is selected; links
        /// with no contract never match. Without a scope, the match uses contractIds directly, so
        /// an empty set keeps no category.
        /// </summary>
        private static IQueryable<SRCategory> AddCategoryContractIdsFilterIfNeeded(DataContext dc, IQueryable<SRCategory> q, HashSet<long> contractIds, TempTableScope selectedContractScope)
        {
            if (selectedContractScope is null)
            {
                return q.Where(cat => cat.SrMachines.Any(link => link.ContractId.HasValue && contractIds.Contains(link.ContractId.Value)));
            }

            var selectedContracts = GetSelectedContractsByTempTable(dc, selectedContractScope);

            return q.Where(cat => cat.SrMachines.Any(link => link.ContractId.HasValue && selectedContracts.Any(contract => contract.Id == link.ContractId.Value)));

        }

        private IQueryable<T> AddQueryModelContractIdsFilterIfNeeded<T>(DataContext dc, IQueryable<T> q) where T : CaseListQueryModel
        {
            // When no contract is selected, the query passes through unchanged.
            if (ContractIds.Count == 0)
            {
                return q;
            }

            // With contractScope set, contracts are matched by a temp table subquery, and only the
            // count of ContractIds is read.
            if (contractScope is not null)
            {
                var selectedContracts = GetSelectedContractsByTempTable(dc, contractScope);

                return q.Where(model => model.ContractId.HasValue && selectedContracts.Any(contract => contract.Id == model.ContractId.Value));
            }

            return q.Where(model => model.ContractId.HasValue && ContractIds.Contains(model.ContractId.Value));
        }

        private IQueryable<SR> AddSrContractIdsFilterIfNeeded(DataContext dc,IQueryable<SR> q)
        {
            // When no contract is selected, no case passes here, unlike
            // AddQueryModelContractIdsFilterIfNeeded, which returns the query unchanged.
            if (ContractIds.Count == 0)
            {
                return q.Where(_ => false);
            }

            if (contractScope is not null)
            {
                var selectedContracts = GetSelectedContractsByTempTable(dc, contractScope);

                return q.Where(sr => sr.ContractId.HasValue && selectedContracts.Any(contract => contract.Id == sr.ContractId.Value));
            }

            return q.Where(sr => sr.ContractId.HasValue && ContractIds.Contains(sr.ContractId.Value));
        }

        private async Task<IQueryable<T>> AddQueryModelSystemFilterIfRequired<T>(DataContext dc, IQueryable<T> q, CancellationToken ct) where T : CaseListQueryModel
        {
            // Returning early skips the database lookup of system case ids when no system is
            // selected.
            if (SystemIds.Count == 0)
            {
                return q;
            }

            var systemSrIds = await GetSrIdsForSelectedSystemsAsync(dc, ct);

            return AddQueryModelIdsFilterIfNeeded(dc, systemSrIds, q);
        }

        private static IQueryable<SR> GetSelectedSrsByTempTable(DataContext dc, TempTableScope scope)
        {
            // The table and column names come from the EF model mapping for SR, so the SQL follows
            // that mapping. Each name is escaped with EscapeIdentifier before it is quoted into
            // the string. The temp table is joined on a column literally named Id. The result
            // stays a composable, untracked query that the filters above nest inside Any as a
            // subquery.
            var (entityType, storeObject, tableName) = dc.GetEntityInfo<SR>();
            var columnName = entityType.GetColumnName(storeObject, nameof(SR.Id));
            var safeTable = tableName.EscapeIdentifier();
            var safeColumn = columnName.EscapeIdentifier();
            var safeScopedTable = scope.TableName.EscapeIdentifier();
            var sql = $"SELECT sr.* FROM \"{safeTable}\" sr INNER JOIN \"{safeScopedTable}\" t ON sr.\"{safeColumn}\" = t.Id";
            return dc.Set<SR>().FromSqlRaw(sql).AsNoTracking();
        }
    }

}
