/*
 * Turns a case-list query into finished CaseListModel rows. The query is materialized once, and
 * the per-case extras (device names, issue types, assignees, task progress and field behaviors)
 * are each loaded in bulk into dictionaries keyed by SrId, then joined back case by case. Default
 * behaviors of regular categories are attached to the query models before the field behaviors are
 * mapped, so the Category objects handed on already carry them. Other helpers build temp-table
 * joins over mapped tables, choose the sort order and merge trimmed, de-duplicated text values per
 * case.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.QueryModels;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions.Utility;

namespace LordaLin.Imms.Actions
{
    public sealed partial class GetCaseListModelsAction : IDataAction<CaseListDataModel>, IPageable
    {
        /// <summary>
        /// Returns untracked Contract entities whose Id appears in the scope's temp table. The
        /// table and Id column names come from the EF model, so a renamed mapping is still found,
        /// and each is escaped before being double-quoted. The temp table's own column is written
        /// as t.Id. The result is still an IQueryable, so callers can compose filters onto the raw
        /// SQL.
        /// </summary>
        private static IQueryable<Contract> GetSelectedContractsByTempTable(DataContext dc, TempTableScope scope)
        {
            var (entityType, storeObjectId, tableName) = dc.GetEntityInfo<Contract>();
            var idColumnName = DataContextExtensions.GetColumnName(entityType, storeObjectId, nameof(Contract.Id));

            var escapedTableName = tableName.EscapeIdentifier();
            var escapedIdColumnName = idColumnName.EscapeIdentifier();
            var escapedTempTableName = scope.TableName.EscapeIdentifier();

            var sql =
                $"SELECT contract.* FROM \"{escapedTableName}\" contract " +
                $"INNER JOIN \"{escapedTempTableName}\" t ON contract.\"{escapedIdColumnName}\" = t.Id";

            // The SQL string contains no parameters, only escaped identifiers. AsNoTracking means
            // changes made to the returned contracts are not saved by this context.
            return dc.Set<Contract>()
                .FromSqlRaw(sql)
                .AsNoTracking();
        }

        /// <summary>
        /// Resolves both property names to mapped column names of TEntity's table, then passes the
        /// table and the two columns to scope.QueryColumnAsync, which returns the selected column
        /// as long values. Both names must be mapped properties of TEntity.
        /// </summary>
        private static async Task<List<long>> QueryIdsByTempTableAsync<TEntity>(
            DataContext dc,
            TempTableScope scope,
            string selectPropertyName,
            string joinPropertyName,
            CancellationToken ct) where TEntity : class
        {
            var (entityType, storeObjectId, tableName) = dc.GetEntityInfo<TEntity>();

            var selectColumnName = DataContextExtensions.GetColumnName(entityType, storeObjectId, selectPropertyName);
            var joinColumnName = DataContextExtensions.GetColumnName(entityType, storeObjectId, joinPropertyName);

            return await scope.QueryColumnAsync<long>(tableName, selectColumnName, joinColumnName, ct);
        }

        /// <summary>
        /// SortItem picks the key and SortAscending its direction, with FinallyByName(true) as the
        /// last tie-breaker. An unknown SortItem returns q unordered.
        /// </summary>
        private IQueryable<CaseListQueryModel> Order(IQueryable<CaseListQueryModel> q)
        {
            return SortItem switch
            {
                "Category" => q.OrderBy(model => model.Category.Name, SortAscending).FinallyByName(true),
                "Created" => q.OrderBy(model => model.SrCreated, SortAscending).FinallyByName(true),
                "Updated" => q.OrderBy(model => model.SrLastModified, SortAscending).FinallyByName(true),
                "Status" => q.OrderBy(model => model.StateOrder, SortAscending).FinallyByName(true),
                "Priority" => q.OrderBy(model => model.PriorityNum, SortAscending).FinallyByName(true),
                "Due" => q.OrderBy(model => model.SrDueDate.HasValue ? 0 : 1)
                .ThenBy(model => model.SrDueDate ?? model.SrCreated, SortAscending)
                .ThenByDescending(model => model.PriorityNum)
                .FinallyByName(true),
                _ => q
            };
        }
        /// <summary>
        /// Returns an empty list without any further queries when q yields nothing. The output
        /// keeps the query's order, and a case with no entry in a lookup dictionary gets that
        /// dictionary's default value.
        /// </summary>
        private async Task<ICollection<CaseListModel>> ResolveCaseListModelsAsync(DataContext dc, IQueryable<CaseListQueryModel> q, CancellationToken ct)
        {
            var caseBasicModels = await q.ToArrayAsync(ct);

            if (caseBasicModels.Length == 0)
            {
                return new List<CaseListModel>();
            }

            // Mutates the query models in place and must run before the field-behavior mapping
            // below, which passes model.Category on.
            await PopulateCategoryDefaultBehaviorsAsync(dc, caseBasicModels, ct);

            var deviceNamesDictionary = await GetSrDeviceIssueListModelAsync(dc, caseBasicModels, ct);
            var issueTypesDictionary = await GetDrawingCaseListModelsAction.ResolveIssueTypesDictionaryAsync(dc, caseBasicModels, ct);
            var assigneeNamesDictionary = await GetSrAssigneeListModelAsync(dc, caseBasicModels, ct);
            var caseToTaskProgressDictionary = await ResolveTasksProgressDictionary(dc, caseBasicModels, ct);

            // Loaded once and shared by the field-behavior lookup and every CaseListModel.
            var instanceSetting = await dc.GetInstanceSettingAsync(ct);
            var fieldBehaviorModelsDictionary = await ResolveFieldBehaviorModelsDictionaryAsync(dc, caseBasicModels, instanceSetting, ct);
            // The text is formatted once per case id. Cases with no assignee entry fall back to
            // AppResources.NotAvailable below.
            var responsiblePartyTextsByCaseId = assigneeNamesDictionary.ToDictionary(
                kvp => kvp.Key,
                kvp => ResponsiblePartyTextFormatter.GetResponsiblePartyText(kvp.Value));

            var caseListModelCollection = new List<CaseListModel>(caseBasicModels.Length);
            foreach (var caseBasicModel in caseBasicModels)
            {
                var deviceNames = deviceNamesDictionary.GetOrDefault(caseBasicModel.SrId);
                var issueTypes = issueTypesDictionary.GetOrDefault(caseBasicModel.SrId);
                var taskProgress = caseToTaskProgressDictionary.GetOrDefault(caseBasicModel.SrId);
                var fieldBehaviorModels = fieldBehaviorModelsDictionary.GetOrDefault(caseBasicModel.SrId);

                caseListModelCollection.Add(
                    new CaseListModel(
                        caseBasicModel,
                        deviceNames,
                        issueTypes,
                        taskProgress,
                        fieldBehaviorModels,
                        timeZoneOffsetProvider,
                        instanceSetting)
                    {
                        ResponsiblePartyText = responsiblePartyTextsByCaseId.GetValueOrDefault(caseBasicModel.SrId, AppResources.NotAvailable)
                    });
            }
            return caseListModelCollection;
        }
        /// <summary>
        /// Public overload that drops null models and looks up behaviors by (ContractId,
        /// CategoryId, StateId) without passing an instance setting.
        /// </summary>
        public static async Task<Dictionary<long, SRFieldBehaviorModel>> ResolveFieldBehaviorModelsDictionaryAsync(
            DataContext dc,
            CaseListQueryModel[] models,
            CancellationToken ct)
        {
            var problemModels = models.Where(model => model is not null).ToArray();
            if (problemModels.Length == 0)
            {
                return new Dictionary<long, SRFieldBehaviorModel>();
            }

            var fieldBehaviorsByKey = await dc.GetSRCategoryStateFieldBehaviorsAsync(
                problemModels.Select(model => (
                    model.ContractId,
                    model.CategoryId,
                    model.StateId)),
                ct);

            return MapFieldBehaviorModels(problemModels, fieldBehaviorsByKey);
        }

        /// <summary>
        /// Same as the public overload, but it forwards an instance setting the caller has already
        /// loaded.
        /// </summary>
        private static async Task<Dictionary<long, SRFieldBehaviorModel>> ResolveFieldBehaviorModelsDictionaryAsync(
            DataContext dc,
            CaseListQueryModel[] models,
            InstanceSetting instanceSetting,
            CancellationToken ct)
        {
            var problemModels = models.Where(model => model is not null).ToArray();
            if (problemModels.Length == 0)
            {
                return new Dictionary<long, SRFieldBehaviorModel>();
            }

            var fieldBehaviorsByKey = await dc.GetSRCategoryStateFieldBehaviorsAsync(
                problemModels.Select(model => (
                    model.ContractId,
                    model.CategoryId,
                    model.StateId)),
                instanceSetting,
                ct);

            return MapFieldBehaviorModels(problemModels, fieldBehaviorsByKey);
        }

        /// <summary>
        /// Builds one entry per SrId; a repeated SrId keeps the last model seen. A key with no
        /// behaviors passes null to SRFieldBehaviorListModel.
        /// </summary>
        private static Dictionary<long, SRFieldBehaviorModel> MapFieldBehaviorModels(
            CaseListQueryModel[] problemModels,
            IReadOnlyDictionary<(long? ContractId, long? CategoryId, long? StateId), IDictionary<SRField, FieldBehavior>> fieldBehaviorsByKey)
        {
            var dictionary = new Dictionary<long, SRFieldBehaviorModel>(problemModels.Length);
            foreach (var model in problemModels)
            {
                var key = (model.ContractId, model.CategoryId, model.StateId);
                dictionary[model.SrId] = new SRFieldBehaviorListModel(
                    model.Category,
                    fieldBehaviorsByKey.GetValueOrDefault(key),
                    false);
            }

            return dictionary;
        }
        /// <summary>
        /// Loads the default field behaviors of regular categories and attaches them to the categories of the given cases.
        /// </summary>
        private static async Task PopulateCategoryDefaultBehaviorsAsync(
            DataContext dc,
            CaseListQueryModel[] models,
            CancellationToken ct)
        {
            // The set holds distinct category ids; cases without a category are left out of the
            // query.
            var categoryIdSet = models
                .Where(model => model.CategoryId.HasValue)
                .Select(model => model.CategoryId!.Value)
                .ToHashSet();

            // No categories means no database round trip.
            if (categoryIdSet.Count == 0)
            {
                return;
            }

            // Only categories that have rows appear in this dictionary.
            var defaultBehaviorsByCategoryId = await dc.Set<SRCategoryFieldBehavior>()
                .AsNoTracking()
                .Where(it => categoryIdSet.Contains(it.CategoryId))
                .GroupBy(it => it.CategoryId)
                .ToDictionaryAsync(
                    group => group.Key,
                    group => (ICollection<SRCategoryFieldBehavior>)group.ToList(),
                    ct);

            foreach (var model in models)
            {
                // Skips null models, models without a category id, and categories that are not
                // RegularCategory. Those keep whatever DefaultBehaviors they already had.
                if (model?.CategoryId is not { } categoryId ||
                    model.Category is not { Type: MaintenanceCategoryType.RegularCategory })
                {
                    continue;
                }

                // A regular category with no stored rows gets an empty list rather than null.
                model.Category.DefaultBehaviors =
                    defaultBehaviorsByCategoryId.GetValueOrDefault(categoryId)
                    ?? new List<SRCategoryFieldBehavior>();
            }
        }

        /// <summary>
        /// Trims each value and skips null or whitespace-only ones. It creates the list for a case
        /// on the first value it sees, and adds a value only if no case-insensitive match is
        /// already there, so the first spelling and the arrival order are kept. Example: (1," Pump
        /// "), (1,"pump"), (1,"  ") gives 1 → ["Pump"].
        /// </summary>
        internal static void AddDistinctTrimmedValues(
            IDictionary<long, List<string>> destination,
            IEnumerable<(long SrId, string? Value)> rows)
        {
            foreach (var (srId, rawValue) in rows)
            {
                var value = rawValue?.Trim();
                if (string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }

                if (!destination.TryGetValue(srId, out var existing))
                {
                    existing = new List<string>();
                    destination[srId] = existing;
                }

                // This is a linear scan of the existing list for each incoming value.
                if (!existing.Contains(value, StringComparer.OrdinalIgnoreCase))
                {
                    existing.Add(value);
                }
            }
        }
    }
}
