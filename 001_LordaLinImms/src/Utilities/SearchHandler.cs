/*
 * Runs one query against eight data searches in turn through the action executor, then merges and
 * ranks the results for display. Search shows a progress view while the searches run, passes
 * barcode delimiters when asked, and collects all models before ranking. Ranking puts exact
 * matches first, then identifier matches, then field matches, each ordered by rank and name and
 * capped at SearchResultLimit. A cancelled search returns null instead of a list, so callers must
 * check for it.
 */
using System.Diagnostics;
using LordaLin.Imms.Actions.Search;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Extensions;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

public class SearchHandler : ISearchHandler
{
    /// <summary>
    /// Cap on the ranked list, applied once after exact and identifier matches and again after
    /// field matches are appended.
    /// </summary>
    private const int SearchResultLimit = 800;

    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IViewModelNavigator navigator;

    private readonly ILogger logger = Logging.GetLogger<SearchHandler>();

    public SearchHandler(IDataActionExecutor dataActionExecutor, IViewModelNavigator navigator)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
    }

    /// <summary>
    /// A null or empty query returns an empty array at once, without showing progress. Cancellation
    /// before field ranking yields null; any other exception is passed to OnIgnoredException, and
    /// ranking then runs on whatever searchModels holds.
    /// </summary>
    public async Task<IList<BaseSearchListModel>> Search(string query, long? systemId, SearchType type = SearchType.Default, CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(query))
        {
            return Array.Empty<BaseSearchListModel>();
        }
        
        var searchWatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", GetType().Name);
        
        // Stays empty unless all eight searches finish, since it is only replaced after the last
        // one; a failure in any search drops the results of the others.
        var searchModels = new List<BaseSearchListModel>();
        try
        {
            // The progress view is disposed when the try block ends, whether the searches finish
            // or throw.
            await using var pc = await navigator.DisplayProgressAsync(null, ct);
            
            pc.Report(AppResources.SearchingForItemsMatchingColon + "\n" + query);
            
            // Only barcode searches pass a backslash and a newline as delimiters; other search
            // types pass null to every action.
            var delimiters = type == SearchType.Barcode ? new[] { '\\', '\n' } : null;
            // The searches observe the progress view's token, not ct; ct only reaches the progress
            // display and the check before field ranking.
            var cancellationToken = pc.ViewModel.GetCancellationToken();
            
            var completedSearchModels = new List<BaseSearchListModel>();
            
            // Searches run one after another, not in parallel, and only the device search receives
            // systemId. Their order decides the order of models that tie on rank and name, since
            // OrderBy is stable.
            completedSearchModels.AddRange(await DoSearchDevicesAsync(dataActionExecutor, query, systemId, delimiters, cancellationToken));
            completedSearchModels.AddRange(await DoSearchCasesAsync(dataActionExecutor, query, delimiters, cancellationToken));
            completedSearchModels.AddRange(await DoSearchWorkTicketsAsync(dataActionExecutor, query, delimiters, cancellationToken));
            completedSearchModels.AddRange(await DoSearchAssetsAsync(dataActionExecutor, query, delimiters, cancellationToken));
            completedSearchModels.AddRange(await DoSearchTasksAsync(dataActionExecutor, query, delimiters, cancellationToken));
            completedSearchModels.AddRange(await DoSearchDrawingsAsync(dataActionExecutor, query, delimiters, cancellationToken));
            completedSearchModels.AddRange(await DoSearchDrawingSetsAsync(dataActionExecutor, query, delimiters, cancellationToken));
            completedSearchModels.AddRange(await DoSearchLocationsAsync(dataActionExecutor, query, delimiters, cancellationToken));
            
            searchModels = completedSearchModels;
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        catch (Exception e)
        {
            e.OnIgnoredException();
        }

        logger.LogInformation("{TypeName} search completed. Elapsed: {Elapsed}", GetType().Name, searchWatch.Elapsed);
        
        var rankWatch = Stopwatch.StartNew();
        var formattedQuery = FormatQuery(query);
        // Both a list and a set are kept: the list holds every exact match for ordering, and the
        // set lets the next loop skip them quickly.
        var exactFieldMatches = new List<BaseSearchListModel>();
        var exactFieldMatchSet = new HashSet<BaseSearchListModel>();
        foreach (var model in searchModels)
        {
            // The exact-match test gets the bold-wrapped query from FormatQuery, while the
            // identifier and field tests below compare against the raw query.
            if (model.IsExactMatch(formattedQuery))
            {
                exactFieldMatches.Add(model);
                exactFieldMatchSet.Add(model);
            }
        }

        var idMatches = new List<(BaseSearchListModel Model, int Rank)>();
        var fieldMatches = new List<BaseSearchListModel>();
        var remainingSet = new HashSet<BaseSearchListModel>();
        foreach (var model in searchModels)
        {
            // Skips exact matches and, through remainingSet.Add returning false, any model already
            // seen, so a model found by two searches is ranked once under the model's own
            // equality.
            if (exactFieldMatchSet.Contains(model) || !remainingSet.Add(model))
            {
                continue;
            }
            
            // For example, with query "P-10", a model with identifier "p-10" gets 1, one with
            // "P-100" gets 2, and one whose identifiers do not contain it at all goes to the field
            // list.
            var idRank = GetIdRank(model, query);
            if (idRank != null)
            {
                idMatches.Add((model, idRank.Value));
            }
            else
            {
                fieldMatches.Add(model);
            }
        }

        // Exact matches are listed by name, then identifier matches by rank 1 to 3 and then name,
        // cut off at the limit.
        var results = exactFieldMatches
            .OrderBy(it => it.Name)
            .Distinct()
            .Concat(
                idMatches
                    .OrderBy(it => it.Rank)
                    .ThenBy(it => it.Model.Name)
                    .Select(it => it.Model)
            )
            .Take(SearchResultLimit)
            .ToList();

        // A full list after exact and identifier matches returns without scoring any field match,
        // so GetFieldRank is never called on this path.
        if (results.Count >= SearchResultLimit)
        {
            logger.LogInformation("{TypeName} search ranking completed. Elapsed: {Elapsed}", GetType().Name, rankWatch.Elapsed);
            return results;
        }

        // Check cancellation before starting potentially expensive operations
        if (ct.IsCancellationRequested)
        {
            // Cancellation here returns null even though all searches finished and ranked results
            // exist.
            logger.LogInformation("{TypeName} search ranking cancelled. Elapsed: {Elapsed}", GetType().Name, rankWatch.Elapsed);
            logger.LogInformation("{TypeName} Total search time: {Elapsed}", GetType().Name, searchWatch.Elapsed);
            return null;
        }

        // The projection is lazy: GetFieldRank runs only when the ordering below is materialised
        // by ToList, once per field match.
        var scoredFieldMatches = fieldMatches
            .Select(it => (Model: it, Rank: GetFieldRank(it, formattedQuery, query)));

        // Field matches rank 5 to 9 and so always follow identifier matches (1 to 3); the combined
        // list is capped again at 800.
        searchModels = results
            .Concat(
                scoredFieldMatches
                    .OrderBy(it => it.Rank)
                    .ThenBy(it => it.Model.Name)
                    .Select(it => it.Model)
            )
            .Take(SearchResultLimit)
            .ToList();
        
        logger.LogInformation("{TypeName} search ranking completed. Elapsed: {Elapsed}", GetType().Name, rankWatch.Elapsed);
        logger.LogInformation("{TypeName} Total search time: {Elapsed}", GetType().Name, searchWatch.Elapsed);

        return searchModels;
    }

    /// <summary>
    /// Wraps the query in bold tags, e.g. "pump" becomes "&lt;b&gt;pump&lt;/b&gt;", the form that
    /// IsExactMatch and HasExactMatchingFields are given.
    /// </summary>
    public static string FormatQuery(string query)
    {
        return "<b>" + query + "</b>";
    }

    #region Search and matching methods

    /// <summary>
    /// Each of these helpers runs one action and keeps only elements that are BaseSearchListModel,
    /// dropping any other type and null entries.
    /// </summary>
    private static async Task<ICollection<BaseSearchListModel>> DoSearchDevicesAsync(IDataActionExecutor dataActionExecutor, string query, long? systemId, char[] delimiters, CancellationToken ct)
    {
        var devices = await dataActionExecutor.Run(new GetMatchingDevicesAction(query, systemId, delimiters), ct);
        return devices.OfType<BaseSearchListModel>().ToList();
    }

    private static async Task<ICollection<BaseSearchListModel>> DoSearchCasesAsync(IDataActionExecutor dataActionExecutor, string query, char[] delimiters, CancellationToken ct)
    {
        var cases = await dataActionExecutor.Run(new GetMatchingCasesAction(query, delimiters), ct);
        return cases.OfType<BaseSearchListModel>().ToList();
    }

    private static async Task<ICollection<BaseSearchListModel>> DoSearchWorkTicketsAsync(IDataActionExecutor dataActionExecutor, string query, char[] delimiters, CancellationToken ct)
    {
        var workTickets = await dataActionExecutor.Run(new GetMatchingWorkTicketsAction(query, delimiters), ct);
        return workTickets.OfType<BaseSearchListModel>().ToList();
    }

    private static async Task<ICollection<BaseSearchListModel>> DoSearchAssetsAsync(IDataActionExecutor dataActionExecutor, string query, char[] delimiters, CancellationToken ct)
    {
        var assets = await dataActionExecutor.Run(new GetMatchingAssetsAction(query, delimiters), ct);
        return assets.OfType<BaseSearchListModel>().ToList();
    }

    private static async Task<ICollection<BaseSearchListModel>> DoSearchTasksAsync(IDataActionExecutor dataActionExecutor, string query, char[] delimiters, CancellationToken ct)
    {
        var tasks = await dataActionExecutor.Run(new GetMatchingTasksAction(query, delimiters), ct);
        return tasks.OfType<BaseSearchListModel>().ToList();
    }

    private static async Task<ICollection<BaseSearchListModel>> DoSearchDrawingsAsync(IDataActionExecutor dataActionExecutor, string query, char[] delimiters, CancellationToken ct)
    {
        var drawings = await dataActionExecutor.Run(new GetMatchingDrawingAction(query, delimiters), ct);
        return drawings.OfType<BaseSearchListModel>().ToList();
    }

    private static async Task<ICollection<BaseSearchListModel>> DoSearchDrawingSetsAsync(IDataActionExecutor dataActionExecutor, string query, char[] delimiters, CancellationToken ct)
    {
        var drawingSets = await dataActionExecutor.Run(new GetMatchingDrawingSetAction(query, delimiters), ct);
        return drawingSets.OfType<BaseSearchListModel>().ToList();
    }

    private static async Task<ICollection<BaseSearchListModel>> DoSearchLocationsAsync(IDataActionExecutor dataActionExecutor, string query, char[] delimiters, CancellationToken ct)
    {
        var locations = await dataActionExecutor.Run(new GetMatchingLocationAction(query, delimiters), ct);
        return locations.OfType<BaseSearchListModel>().ToList();
    }

    /// <summary>
    /// Rank 1 is an equal identifier, 2 a prefix, 3 a substring, all case-insensitive; a model whose
    /// identifiers match none of these, or that has no identifiers, returns null and is ranked as a
    /// field match.
    /// </summary>
    private static int? GetIdRank(BaseSearchListModel model, string query)
    {
        // Equality is tested before prefix and prefix before substring, since an equal identifier
        // is also a prefix and a substring; reordering would lower its rank.
        if (model.IdSnippets.Any(s => s.Equals(query, StringComparison.InvariantCultureIgnoreCase)))
        {
            return 1;
        }
        if (model.IdSnippets.Any(s => s.StartsWith(query, StringComparison.InvariantCultureIgnoreCase)))
        {
            return 2;
        }
        if (model.IdSnippets.Any(s => s.Contains(query, StringComparison.InvariantCultureIgnoreCase)))
        {
            return 3;
        }
        return null;
    }

    /// <summary>
    /// Scores a model left out of the exact and identifier groups, testing in order the formatted
    /// exact-field match, then equal, prefix and substring field snippets; a model matching none
    /// still gets 9 and stays in the list.
    /// </summary>
    private static int GetFieldRank(BaseSearchListModel model, string formattedQuery, string query)
    {
        if (model.HasExactMatchingFields(formattedQuery))
        {
            return 5;
        }
        if (model.FieldSnippets.Any(s => s.Equals(query, StringComparison.InvariantCultureIgnoreCase)))
        {
            return 6;
        }
        if (model.FieldSnippets.Any(s => s.StartsWith(query, StringComparison.InvariantCultureIgnoreCase)))
        {
            return 7;
        }
        if (model.FieldSnippets.Any(s => s.Contains(query, StringComparison.InvariantCultureIgnoreCase)))
        {
            return 8;
        }
        return 9;
    }

    #endregion
}
