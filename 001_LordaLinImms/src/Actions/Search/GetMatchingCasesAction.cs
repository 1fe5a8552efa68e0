using System.Diagnostics;
using LordaLin.Imms.Actions.Search.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingCasesAction : SearchAction, IDataAction<ICollection<CaseSearchListModel>>
{
    private const string TypeName = nameof(GetMatchingCasesAction);

    private readonly ILogger logger = Logging.GetLogger<GetMatchingCasesAction>();

    public GetMatchingCasesAction(string searchQuery, char[]? delimiters = null) : base(searchQuery, delimiters)
    {
    }

    public async Task<ICollection<CaseSearchListModel>> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();
        long totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        // An empty case table returns an empty list at once, skipping every query below.
        if (!await dc.Set<SR>().AnyAsync(ct))
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
            return new List<CaseSearchListModel>();
        }
        var matchingCases = await ResolveCasesAsync(dc, ct);
        int directMatchCount = matchingCases.Count;
        // Attribute searches run only when identity matching did not return exactly 100 cases, so
        // a full page of direct hits skips all of them.
        if (matchingCases.Count != 100)
        {
            // UnionWith keeps the first model added for a case when later sets hold an equal one,
            // so the order of these calls decides which snippet and fields are shown, assuming
            // model equality is by case.
            matchingCases.UnionWith(await ResolveCasesWithMatchingJobNumbersAsync(dc, ct));
            matchingCases.UnionWith(await ResolveCasesWithMatchingDevicesAsync(dc, ct));
            matchingCases.UnionWith(await ResolveCasesWithMatchingLocationsAsync(dc, ct));
            matchingCases.UnionWith(await ResolveCasesWithMatchingDeviceAssetsAsync(dc, ct));
            matchingCases.UnionWith(await ResolveCasesWithMatchingPmTaskDevicesAsync(dc, ct));
            matchingCases.UnionWith(await ResolveCasesWithCustomFieldsAsync(dc, ct));
            matchingCases.UnionWith(await ResolveCasesWithMatchingUpdateDescriptionAsync(dc, ct));
        }
        // The substring pass runs even when the direct pass filled the limit; with 100 direct
        // matches it is asked for 0 results. Its limit counts only direct identity matches, not
        // attribute matches added above, so the final set can hold more than 100 cases. Ids
        // already found are excluded so the same case is not returned twice.
        matchingCases.UnionWith(await ResolveCasesBySubstringAsync(dc, matchingCases.Select(model => model.Id).ToHashSet(), 100 - directMatchCount, ct));
        await PopulateCaseIconStatesAsync(dc, matchingCases, ct);
        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        return matchingCases;
    }

    private async Task<ISet<CaseSearchListModel>> ResolveCasesBySubstringAsync(DbContext dc, ISet<long> excludedIds, int count, CancellationToken ct)
    {
        // A null delimiter list is passed as empty so the substring action always receives a list.
        var bySubstringSearchAction = new GetMatchingCasesIdAndNumberBySubstringAction(SearchQuery, DelimiterList ?? [], excludedIds, count);
        var bySubstingResults = await bySubstringSearchAction.Execute(dc, ct);
        // Number, name and external number are highlighted against the query fragments, and
        // snippets are filtered against the whole query.
        var bySubstingModels = bySubstingResults.Select(match => new CaseSearchListModel(match.Id, HighlightSubstring(match.Number, QueryFragments)) { IdSnippets = new[] { match.Number }.FilterValid(SearchQuery), IsIdentitySubstringMatch = true, FieldSnippets = new[] { match.Name, match.ExternalNumber }.FilterValid(SearchQuery), Summary = HighlightSubstring(match.Name, QueryFragments), ExternalNumber = HighlightSubstring(match.ExternalNumber, QueryFragments) }).ToHashSet();
        return bySubstingModels;
    }

    private static async Task PopulateCaseIconStatesAsync(DbContext dc, ICollection<CaseSearchListModel> matchingCases, CancellationToken ct)
    {
        var ids = matchingCases.Select(model => model.Id).ToList();
        // Skips the database round trip when nothing matched.
        if (ids.Count == 0)
        {
            return;
        }
        // Icon state is read in one query for all results after merging, so each case is looked up
        // once whichever search found it.
        var iconStates = await dc.Set<SR>().AsNoTracking().Where(sr => ids.Contains(sr.Id)).Select(sr => new CaseIconRecord(sr.Id, (SRCategory)sr.CategoryLabel, sr.PriorityColor, sr.IsOpen)).ToDictionaryAsync(record => record.Id, ct);
        foreach (var matchingCase in matchingCases)
        {
            // Cases with no row in the icon query keep their default flags rather than being
            // dropped.
            if (!iconStates.TryGetValue(matchingCase.Id, out var state))
            {
                continue;
            }
            matchingCase.IsClosed = !state.IsOpen;
            // A case counts as preventive only while open; a closed preventive or internal case is
            // shown as closed instead.
            matchingCase.IsPm = state.IsOpen && state.Category is SRCategory.Preventive or SRCategory.Internal;
            // The priority flag is also limited to open cases, and only the exact value 1 of
            // PriorityColor sets it.
            matchingCase.IsPcCchCallSet = state.IsOpen && state.PriorityColor == 1;
        }
    }

    private async Task<ISet<CaseSearchListModel>> ResolveCasesAsync(DbContext dc, CancellationToken ct)
    {
        var identityAction = new GetMatchingCasesIdAndNumberAction(SearchQuery);
        var identityMatches = await identityAction.Execute(dc, ct);
        // Identity matches carry only the id and number, with no snippets.
        return identityMatches.Select(match => new CaseSearchListModel(match.Id, match.Number)).ToHashSet();
    }

    private async Task<ISet<CaseSearchListModel>> ResolveCasesWithMatchingDeviceAssetsAsync(DbContext dc, CancellationToken ct)
    {
        var action = new GetMatchingCasesWithDeviceAssetAction(SearchQuery);
        var matches = await action.Execute(dc, ct);
        return await BuildCaseAttributeModelsAsync(dc, matches, static (record, snippet, attributeMatch, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { snippet }.FilterValid(query), SerialNumber = attributeMatch.MatchedContent, AssetNumber = attributeMatch.MatchedAssetNumber, Category = attributeMatch.Category }, SearchQuery, ct);
    }

    private async Task<ISet<CaseSearchListModel>> ResolveCasesWithMatchingDevicesAsync(DbContext dc, CancellationToken ct)
    {
        var action = new GetMatchingCasesWithDeviceAction(SearchQuery);
        var matches = await action.Execute(dc, ct);
        return await BuildCaseAttributeModelsAsync(dc, matches, static (record, snippet, attributeMatch, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { snippet }.FilterValid(query), SerialNumber = attributeMatch.MatchedContent, AssetNumber = attributeMatch.MatchedAssetNumber, Category = attributeMatch.Category }, SearchQuery, ct);
    }

    private async Task<ISet<CaseSearchListModel>> ResolveCasesWithMatchingPmTaskDevicesAsync(DbContext dc, CancellationToken ct)
    {
        var action = new GetMatchingCasesPmTaskDevicesAction(SearchQuery);
        var matches = await action.Execute(dc, ct);
        return await BuildCaseModelsAsync(dc, matches, static (record, match, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { match.SnippetContent }.FilterValid(query), MatchingTaskName = match.TaskName, MatchingTaskModel = match.TaskModel }, SearchQuery, ct);
    }

    private async Task<ISet<CaseSearchListModel>> ResolveCasesWithMatchingLocationsAsync(DbContext dc, CancellationToken ct)
    {
        var action = new GetMatchingCasesWithLocationAction(SearchQuery);
        var matches = await action.Execute(dc, ct);
        return await BuildCaseAttributeModelsAsync(dc, matches, static (record, snippet, attributeMatch, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { snippet }.FilterValid(query), Building = attributeMatch.MatchedContent, Category = attributeMatch.Category }, SearchQuery, ct);
    }

    private async Task<ISet<CaseSearchListModel>> ResolveCasesWithMatchingJobNumbersAsync(DbContext dc, CancellationToken ct)
    {
        var action = new GetMatchingCasesWithJobNumberAction(SearchQuery);
        var matches = await action.Execute(dc, ct);
        return await BuildCaseAttributeModelsAsync(dc, matches, static (record, snippet, attributeMatch, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { snippet }.FilterValid(query), JobNumber = attributeMatch.MatchedContent, Category = attributeMatch.Category }, SearchQuery, ct);
    }

    private async Task<ISet<CaseSearchListModel>> ResolveCaseStringFieldsAsync(DbContext dc, CancellationToken ct)
    {
        var action = new GetMatchingCasesStringFieldAction(SearchQuery);
        var matches = await action.Execute(dc, ct);
        return await BuildCaseAttributeModelsAsync(dc, matches, static (record, snippet, attributeMatch, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { snippet }.FilterValid(query), MatchingProperty = attributeMatch.MatchingProperty, Category = attributeMatch.Category }, SearchQuery, ct);
    }

    private async Task<ISet<CaseSearchListModel>> ResolveCaseLongFieldsAsync(DbContext dc, CancellationToken ct)
    {
        var action = new GetMatchingCasesLongFieldAction(SearchQuery);
        var matches = await action.Execute(dc, ct);
        return await BuildCaseAttributeModelsAsync(dc, matches, static (record, snippet, attributeMatch, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { snippet }.FilterValid(query), MatchingProperty = attributeMatch.MatchingProperty, Category = attributeMatch.Category }, SearchQuery, ct);
    }

    private async Task<ISet<CaseSearchListModel>> ResolveCaseDoubleFieldsAsync(DbContext dc, CancellationToken ct)
    {
        var action = new GetMatchingCasesDoubleFieldAction(SearchQuery);
        var matches = await action.Execute(dc, ct);
        return await BuildCaseAttributeModelsAsync(dc, matches, static (record, snippet, attributeMatch, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { snippet }.FilterValid(query), MatchingProperty = attributeMatch.MatchingProperty, Category = attributeMatch.Category }, SearchQuery, ct);
    }

    private async Task<ISet<CaseSearchListModel>> ResolveCaseFileFieldsAsync(DbContext dc, CancellationToken ct)
    {
        var action = new GetMatchingCasesFileFieldAction(SearchQuery);
        var matches = await action.Execute(dc, ct);
        return await BuildCaseAttributeModelsAsync(dc, matches, static (record, snippet, attributeMatch, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { snippet }.FilterValid(query), MatchingProperty = attributeMatch.MatchingProperty, Category = attributeMatch.Category }, SearchQuery, ct);
    }

    /// <summary>
    /// Joins string, double, long and file custom field matches into one set; each kind is capped
    /// at 100 cases on its own, so the union can exceed 100.
    /// </summary>
    private async Task<ISet<CaseSearchListModel>> ResolveCasesWithCustomFieldsAsync(DbContext dc, CancellationToken ct)
    {
        // Checked here because the four field searches below run one after another and this stops
        // before the first query starts.
        ct.ThrowIfCancellationRequested();
        var stringFieldCases = await ResolveCaseStringFieldsAsync(dc, ct);
        var doubleFieldCases = await ResolveCaseDoubleFieldsAsync(dc, ct);
        var longFieldCases = await ResolveCaseLongFieldsAsync(dc, ct);
        var customFieldCases = await ResolveCaseFileFieldsAsync(dc, ct);
        var allCustomFieldCases = new HashSet<CaseSearchListModel>(stringFieldCases);
        allCustomFieldCases.UnionWith(doubleFieldCases);
        allCustomFieldCases.UnionWith(longFieldCases);
        allCustomFieldCases.UnionWith(customFieldCases);
        return allCustomFieldCases;
    }

    private async Task<ISet<CaseSearchListModel>> ResolveCasesWithMatchingUpdateDescriptionAsync(DbContext dc, CancellationToken ct)
    {
        var action = new GetMatchingCasesWithUpdateDescriptionAction(SearchQuery);
        var matches = await action.Execute(dc, ct);
        return await BuildCaseModelsAsync(dc, matches, static (record, match, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { match.SnippetContent }.FilterValid(query), UpdateDescription = match.MatchContent }, SearchQuery, ct);
    }

    /// <summary>
    /// Turns attribute matches into list models: keeps the best 100 ranked matches with distinct
    /// case ids, loads the case numbers, and builds one model per match whose case still exists.
    /// </summary>
    private async Task<ISet<CaseSearchListModel>> BuildCaseAttributeModelsAsync(DbContext dc, IReadOnlyCollection<AttributeCaseMatch> matches, Func<CaseRecord, string, AttributeCaseMatch, string, CaseSearchListModel> createModel, string searchQuery, CancellationToken ct)
    {
        if (matches.Count == 0)
        {
            return new HashSet<CaseSearchListModel>();
        }
        // Distinct by case id so a case with several matching attributes yields a single model,
        // and the limit of 100 counts cases rather than matches.
        var topMatches = TakeTopDistinctBy(matches, static it => it.Rank, static it => it.CaseId, 100);
        var caseIds = topMatches.Select(it => it.CaseId);
        var cases = await ResolveCaseRecordsAsync(dc, caseIds, ct);
        if (cases.Count == 0)
        {
            return new HashSet<CaseSearchListModel>();
        }
        // Matches whose case was not returned by the lookup yield null and are dropped by OfType.
        return topMatches.Select(match => cases.TryGetValue(match.CaseId, out var record) ? createModel(record, match.SnippetContent, match, searchQuery) : default).OfType<CaseSearchListModel>().ToHashSet();
    }

    /// <summary>
    /// Generic form of BuildCaseAttributeModelsAsync for match types that pass the whole match,
    /// such as task or update matches, to the model factory.
    /// </summary>
    private async Task<ISet<CaseSearchListModel>> BuildCaseModelsAsync<TMatch>(DbContext dc, IReadOnlyCollection<TMatch> matches, Func<CaseRecord, TMatch, string, CaseSearchListModel> createModel, string searchQuery, CancellationToken ct)
    where TMatch : ICaseMatch
    {
        if (matches.Count == 0)
        {
            return new HashSet<CaseSearchListModel>();
        }
        // Same 100 case limit and ranking rule as for attribute matches.
        var topMatches = TakeTopDistinctBy(matches, static it => it.Rank, static it => it.CaseId, 100);
        var caseIds = topMatches.Select(it => it.CaseId);
        var cases = await ResolveCaseRecordsAsync(dc, caseIds, ct);
        if (cases.Count == 0)
        {
            return new HashSet<CaseSearchListModel>();
        }
        // Matches without a loaded case are dropped the same way as in
        // BuildCaseAttributeModelsAsync.
        return topMatches.Select(match => cases.TryGetValue(match.CaseId, out var record) ? createModel(record, match, searchQuery) : default).OfType<CaseSearchListModel>().ToHashSet();
    }

    /// <summary>
    /// Returns id and number for each requested case that exists; ids not found are simply absent
    /// from the dictionary.
    /// </summary>
    private async Task<Dictionary<long, CaseRecord>> ResolveCaseRecordsAsync(DbContext dc, IEnumerable<long> caseIds, CancellationToken ct)
    {
        // Duplicate ids are removed before building the Contains filter.
        var ids = caseIds.Distinct().ToList();
        if (ids.Count == 0)
        {
            return new Dictionary<long, CaseRecord>();
        }
        // AsNoTracking because these rows are only read to build display models.
        var cases = await dc.Set<SR>().AsNoTracking().Where(sr => ids.Contains(sr.Id)).Select(sr => new CaseRecord(sr.Id, sr.Number)).ToDictionaryAsync(record => record.Id, ct);
        return cases;
    }

    private sealed record CaseRecord(long Id, string Number);

    private sealed record CaseIconRecord(long Id, SRCategory Category, int PriorityColor, bool IsOpen);
}
