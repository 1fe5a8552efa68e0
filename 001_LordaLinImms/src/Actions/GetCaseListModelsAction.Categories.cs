/*
 * Builds the category list for the case list and marks which categories currently have cases to
 * show. On the first call it takes the category ids found in GetCaseListModelsAsync, filters them
 * by category type and contract, orders them, and appends an "All" entry with id 0, caching the
 * result in Categories. Every call then refreshes HasCasesToDisplay on the cached list from
 * GenerateCaseQueryAsync grouped by category id, or clears all flags when the selected systems
 * yield no SR ids.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.QueryModels;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public sealed partial class GetCaseListModelsAction : IDataAction<CaseListDataModel>, IPageable
{
    public async Task<List<CaseCategoryListModel>> ProcessCaseCategoriesDataAsync(DataContext dc, User? currentUser = null, CancellationToken ct = default)
    {
        // The list is built only when Categories is null or empty; later calls reuse it and only
        // recompute the flags.
        if (Categories is not { Count: > 0 })
        {
            HashSet<long> allCategoryIds = await (await GetCaseListModelsAsync(dc, ct))
                .GroupBy(m => m.Category.Id)
                .Select(it => it.Key)
                .ToHashSetAsync(ct);
            // An empty ContractIds means no explicit contract choice, so the visible contract ids
            // are used.
            HashSet<long> contractIds = ContractIds.Count == 0
                ? await ContractQueries.GetVisibleContractIdsAsync(dc, ct)
                : ContractIds;

            // A temp table is created only when no contractScope already exists and the ids split
            // into more than one chunk; await using drops it once this block ends.
            await using TempTableScope? categoryContractScope = contractScope == null && SqliteParameterChunker.Chunk(contractIds, 0).Skip(1).Any()
                ? await dc.CreateTempTableScopeAsync("TempSelect_CaseListCategoryContractIds", contractIds, ct)
                : null;

            IQueryable<SRCategory> categories = dc.Set<SRCategory>()
                .Where(cat => (CategoryTypes.Count == 0 || (cat.Type.HasValue && CategoryTypes.Contains(cat.Type.Value)))
                              && allCategoryIds.Contains(cat.Id));
            categories = AddCategoryContractIdsFilterIfNeeded(dc, categories, contractIds, contractScope ?? categoryContractScope);
            List<CaseCategoryListModel> result = await categories
                .OrderBy(cat => cat.Order)
                .Select(cat => new CaseCategoryListModel(cat.Id, cat.Name, false))
                .ToListAsync(ct);

            // The "All" entry goes last, after the ordered categories.
            result.Add(new CaseCategoryListModel(0, AppResources.AllCategories, false));
            Categories = result;
        }

        // A null set skips this shortcut and falls through; only an empty set means the selected
        // systems matched nothing.
        HashSet<long>? selectedSystemSrIds = await GetSrIdsForSelectedSystemsAsync(dc, ct);
        if (selectedSystemSrIds is { Count: 0 })
        {
            // No systems in scope: all counts are 0 → every category has HasCasesToDisplay = false.
            Categories.ForAll(category => category.HasCasesToDisplay = false);
            return Categories;
        }

        IQueryable<IGrouping<long, CaseListQueryModel>> queryWithCategory = (await GenerateCaseQueryAsync(dc, false, currentUser, false, ct)).GroupBy(m => m.Category.Id);
        // SQL grouping returns only categories that have rows, so categories without cases are
        // absent here and read as false below.
        Dictionary<long, bool> categoryCaseExistence = await queryWithCategory.Select(g => new
            {
                CategoryId = g.Key,
                HasCasesToDisplay = g.Any()
            })
            .ToDictionaryAsync(x => x.CategoryId, x => x.HasCasesToDisplay, ct);

        // For example, existence {3: true} sets category 3 to true, category 5 to false and All to
        // true.
        foreach (CaseCategoryListModel category in Categories)
        {
            // For "All" category (Id == 0), check if any category has cases
            // For regular categories, check if they have cases
            category.HasCasesToDisplay = category.Id == 0
                ? categoryCaseExistence.Values.Any(value => value)
                : categoryCaseExistence.TryGetValue(category.Id, out bool hasCases) && hasCases;
        }
        return Categories;
    }
}
