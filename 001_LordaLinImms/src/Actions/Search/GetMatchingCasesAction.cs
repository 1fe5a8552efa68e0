using System.Diagnostics;
using LordaLin.Imms.Actions.Search.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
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

#if CASE_SUB_ACTIONS_COPY // other version: these resolvers run GetMatchingCases*Action classes declared nowhere, set CaseSearchListModel members (Category, MatchingProperty, SerialNumber, IsPm …) and SR members (CategoryLabel, IsOpen) this project lacks; the #else part queries the full-text tables as GetMatchingCasesAction.CaseIconsAndAttributeExecute/.FtsAndIdentitySubstringSearch/.DeviceMatches/.JobNumberMatches/.LocationMatches/.PmTaskDeviceMatches/.UpdateExecuteAndMatchInterface.cs do
    private async Task<ISet<CaseSearchListModel>> ResolveCasesBySubstringAsync(DbContext dc, ISet<long> excludedIds, int count, CancellationToken ct)
    {
        // A null delimiter list is passed as empty so the substring action always receives a list.
        var bySubstringSearchAction = new GetMatchingCasesIdAndNumberBySubstringAction(SearchQuery, DelimiterList ?? [], excludedIds, count);
        var bySubstringResults = await bySubstringSearchAction.Execute(dc, ct);
        // Number, name and external number are highlighted against the query fragments, and
        // snippets are filtered against the whole query.
        return bySubstringResults.Select(match => new CaseSearchListModel(match.Id, HighlightSubstring(match.Number, QueryFragments)) { IdSnippets = new[] { match.Number }.FilterValid(SearchQuery), IsIdentitySubstringMatch = true, FieldSnippets = new[] { match.Name, match.ExternalNumber }.FilterValid(SearchQuery), Summary = HighlightSubstring(match.Name, QueryFragments), ExternalNumber = HighlightSubstring(match.ExternalNumber, QueryFragments) }).ToHashSet();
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

#else
    private async Task<ISet<CaseSearchListModel>> ResolveCasesBySubstringAsync(DbContext dc, ISet<long> excludedIds, int count, CancellationToken ct)
    {
        // GetMatchingCasesAction.FtsAndIdentitySubstringSearch.cs holds this search on the case's number, name and external number.
        return await SearchByIdentitySubstringsAsync(dc, count, excludedIds, ct);
    }

    private static async Task PopulateCaseIconStatesAsync(DbContext dc, ICollection<CaseSearchListModel> matchingCases, CancellationToken ct)
    {
        // GetMatchingCasesAction.CaseIconsAndAttributeExecute.cs sets the category, icon and priority colour this project's model shows.
        await PopulateCaseIconsAsync(dc, matchingCases, ct);
    }

    /// <summary>
    /// Full-text matches on the case's name, number and external number (FTS_SR columns 0-2) of
    /// non-reference cases, the best 100 by rank.
    /// </summary>
    private async Task<ISet<CaseSearchListModel>> ResolveCasesAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await MatchingRows(dc.Set<FTS_SR>())
            .Join(dc.Set<SR>().Where(sr => !sr.SyncStatus.HasFlag(DataSyncStatus.IsReference)), fts => fts.RowId, sr => sr.Id, (fts, sr) => fts)
            .OrderByDescending(fts => fts.Rank)
            .Take(100)
            .Select(fts => new DirectCaseMatch(
                fts.RowId,
                fts.Rank,
                DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                DataContext.Snippet(fts.Match, "1", "<b>", "</b>", "...", HighlightSize),
                DataContext.Snippet(fts.Match, "2", "<b>", "</b>", "...", HighlightSize),
                DataContext.Snippet(fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize),
                DataContext.Snippet(fts.Match, "1", string.Empty, string.Empty, string.Empty, SnippetSize),
                DataContext.Snippet(fts.Match, "2", string.Empty, string.Empty, string.Empty, SnippetSize)))
            .AsNoTracking()
            .ToListAsync(ct);

        return await BuildCaseModelsAsync(dc, matches, (record, match, query) => new CaseSearchListModel(record.Id, HighlightSubstring(record.Number, QueryFragments)) { IdSnippets = new[] { match.NumberSnippet }.FilterValid(query), FieldSnippets = new[] { match.NameSnippet, match.ExternalNumberSnippet }.FilterValid(query), Summary = match.NameMatch, ExternalNumber = match.ExternalNumberMatch }, SearchQuery, ct);
    }

    /// <summary>
    /// Cases holding a device whose asset name matches (FTS_Asset column 0).
    /// </summary>
    private async Task<ISet<CaseSearchListModel>> ResolveCasesWithMatchingDeviceAssetsAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await MatchingRows(dc.Set<FTS_Asset>(), GetSearchQueryForColumns(["name"]))
            .Join(dc.Set<Device>().Where(device => device.AssetId.HasValue), fts => fts.RowId, device => device.AssetId!.Value, (fts, device) => new { fts, DeviceId = device.Id })
            .Join(dc.Set<DeviceIssue>(), it => it.DeviceId, issue => issue.DeviceId, (it, issue) => new { it.fts, issue.SrId })
            .Join(dc.Set<SR>().Where(sr => !sr.SyncStatus.HasFlag(DataSyncStatus.IsReference)), it => it.SrId, sr => sr.Id, (it, sr) => new { it.fts, CaseId = sr.Id })
            .OrderByDescending(it => it.fts.Rank)
            .Take(AppConstants.SqliteInChunkSize)
            .Select(it => new RelatedCaseMatch(it.CaseId, it.fts.Rank, DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
            .AsNoTracking()
            .ToListAsync(ct);

        return await BuildCaseModelsAsync(dc, matches, static (record, match, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { match.Snippet }.FilterValid(query), DeviceAssetName = match.Match }, SearchQuery, ct);
    }

    /// <summary>
    /// Cases holding a device whose name or display name matches (FTS_Device columns 0-1).
    /// </summary>
    private async Task<ISet<CaseSearchListModel>> ResolveCasesWithMatchingDevicesAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await MatchingRows(dc.Set<FTS_Device>(), GetSearchQueryForColumns(["name", "displayName"]))
            .Join(dc.Set<DeviceIssue>(), fts => fts.RowId, issue => issue.DeviceId, (fts, issue) => new { fts, issue.SrId })
            .Join(dc.Set<SR>().Where(sr => !sr.SyncStatus.HasFlag(DataSyncStatus.IsReference)), it => it.SrId, sr => sr.Id, (it, sr) => new { it.fts, CaseId = sr.Id })
            .OrderByDescending(it => it.fts.Rank)
            .Take(AppConstants.SqliteInChunkSize)
            .Select(it => new DeviceCaseResult(it.CaseId, it.fts.Rank, DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "1", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize), DataContext.Snippet(it.fts.Match, "1", string.Empty, string.Empty, string.Empty, SnippetSize)))
            .AsNoTracking()
            .ToListAsync(ct);

        // The device is named as DeviceSearchListModel.DeviceRecord.ResolveName names it: "Display (Name)", or the name alone.
        return await BuildCaseModelsAsync(dc, matches, static (record, match, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { match.NameSnippet, match.DisplayNameSnippet }.FilterValid(query), DeviceName = !string.IsNullOrWhiteSpace(match.DisplayNameMatch) ? $"{match.DisplayNameMatch} ({match.NameMatch})" : match.NameMatch }, SearchQuery, ct);
    }

    /// <summary>
    /// Cases whose PM task is on a device whose name matches (FTS_Device column 0).
    /// </summary>
    private async Task<ISet<CaseSearchListModel>> ResolveCasesWithMatchingPmTaskDevicesAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await MatchingRows(dc.Set<FTS_Device>(), GetSearchQueryForColumns(["name"]))
            .Join(dc.Set<PMTask>().Where(task => task.DeviceId.HasValue && task.SrId.HasValue), fts => fts.RowId, task => task.DeviceId!.Value, (fts, task) => new { fts, task.SrId })
            .Join(dc.Set<SR>().Where(sr => !sr.SyncStatus.HasFlag(DataSyncStatus.IsReference)), it => it.SrId!.Value, sr => sr.Id, (it, sr) => new { it.fts, CaseId = sr.Id })
            .OrderByDescending(it => it.fts.Rank)
            .Take(AppConstants.SqliteInChunkSize)
            .Select(it => new RelatedCaseMatch(it.CaseId, it.fts.Rank, DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
            .AsNoTracking()
            .ToListAsync(ct);

        return await BuildCaseModelsAsync(dc, matches, static (record, match, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { match.Snippet }.FilterValid(query), PmTaskDeviceName = match.Match }, SearchQuery, ct);
    }

    private async Task<ISet<CaseSearchListModel>> ResolveCasesWithMatchingLocationsAsync(DbContext dc, CancellationToken ct)
    {
        // GetMatchingCasesAction.LocationMatches.cs holds this search on the location's name.
        return await InvokeAsync(dc, ct);
    }

    /// <summary>
    /// Cases whose job number matches (FTS_JobNumber column 0).
    /// </summary>
    private async Task<ISet<CaseSearchListModel>> ResolveCasesWithMatchingJobNumbersAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await MatchingRows(dc.Set<FTS_JobNumber>())
            .Join(dc.Set<SR>().Where(sr => sr.JobNumberId.HasValue && !sr.SyncStatus.HasFlag(DataSyncStatus.IsReference)), fts => fts.RowId, sr => sr.JobNumberId!.Value, (fts, sr) => new { fts, CaseId = sr.Id })
            .OrderByDescending(it => it.fts.Rank)
            .Take(AppConstants.SqliteInChunkSize)
            .Select(it => new RelatedCaseMatch(it.CaseId, it.fts.Rank, DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
            .AsNoTracking()
            .ToListAsync(ct);

        return await BuildCaseModelsAsync(dc, matches, static (record, match, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { match.Snippet }.FilterValid(query), JobNumber = match.Match }, SearchQuery, ct);
    }

    private async Task<ISet<CaseSearchListModel>> ResolveCaseStringFieldsAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await MatchingRows(dc.Set<FTS_SrAttributeString>())
            .Join(dc.Set<SRAttributeString>().Where(field => field.SrId != null && field.AttributeId != null), fts => fts.RowId, field => field.Id, (fts, field) => new { fts, field })
            .OrderByDescending(it => it.fts.Rank)
            .Take(AppConstants.SqliteInChunkSize)
            .Select(it => new AttributeCaseMatch(it.field.SrId!.Value, it.field.AttributeId!.Value, it.fts.Rank, DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
            .AsNoTracking()
            .ToListAsync(ct);

        return await BuildCaseAttributeModelsAsync(dc, matches, static (record, attributeName, attributeMatch, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { attributeName, attributeMatch.Snippet }.FilterValid(query), StringAttributeName = attributeName, StringField = attributeMatch.Match }, SearchQuery, ct);
    }

    private async Task<ISet<CaseSearchListModel>> ResolveCaseLongFieldsAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await MatchingRows(dc.Set<FTS_SrAttributeLong>())
            .Join(dc.Set<SRAttributeLong>().Where(field => field.SrId != null && field.AttributeId != null), fts => fts.RowId, field => field.Id, (fts, field) => new { fts, field })
            .OrderByDescending(it => it.fts.Rank)
            .Take(AppConstants.SqliteInChunkSize)
            .Select(it => new AttributeCaseMatch(it.field.SrId!.Value, it.field.AttributeId!.Value, it.fts.Rank, DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
            .AsNoTracking()
            .ToListAsync(ct);

        return await BuildCaseAttributeModelsAsync(dc, matches, static (record, attributeName, attributeMatch, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { attributeName, attributeMatch.Snippet }.FilterValid(query), LongAttributeName = attributeName, LongField = attributeMatch.Match }, SearchQuery, ct);
    }

    private async Task<ISet<CaseSearchListModel>> ResolveCaseDoubleFieldsAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await MatchingRows(dc.Set<FTS_SrAttributeDouble>())
            .Join(dc.Set<SRAttributeDouble>().Where(field => field.SrId != null && field.AttributeId != null), fts => fts.RowId, field => field.Id, (fts, field) => new { fts, field })
            .OrderByDescending(it => it.fts.Rank)
            .Take(AppConstants.SqliteInChunkSize)
            .Select(it => new AttributeCaseMatch(it.field.SrId!.Value, it.field.AttributeId!.Value, it.fts.Rank, DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
            .AsNoTracking()
            .ToListAsync(ct);

        return await BuildCaseAttributeModelsAsync(dc, matches, static (record, attributeName, attributeMatch, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { attributeName, attributeMatch.Snippet }.FilterValid(query), DoubleAttributeName = attributeName, DoubleField = attributeMatch.Match }, SearchQuery, ct);
    }

    private async Task<ISet<CaseSearchListModel>> ResolveCaseFileFieldsAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await MatchingRows(dc.Set<FTS_EavFile>())
            .Join(dc.Set<SRAttributeFile>().Where(field => field.SrId != null && field.AttributeId != null), fts => fts.RowId, field => field.Id, (fts, field) => new { fts, field })
            .OrderByDescending(it => it.fts.Rank)
            .Take(AppConstants.SqliteInChunkSize)
            .Select(it => new AttributeCaseMatch(it.field.SrId!.Value, it.field.AttributeId!.Value, it.fts.Rank, DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
            .AsNoTracking()
            .ToListAsync(ct);

        return await BuildCaseAttributeModelsAsync(dc, matches, static (record, attributeName, attributeMatch, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { attributeName, attributeMatch.Snippet }.FilterValid(query), FileAttributeName = attributeName, FileField = attributeMatch.Match }, SearchQuery, ct);
    }
#endif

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

#if CASE_SUB_ACTIONS_COPY // other version: GetMatchingCasesWithUpdateDescriptionAction is declared nowhere; the #else part queries as GetMatchingCasesAction.UpdateExecuteAndMatchInterface.cs does
    private async Task<ISet<CaseSearchListModel>> ResolveCasesWithMatchingUpdateDescriptionAsync(DbContext dc, CancellationToken ct)
    {
        var action = new GetMatchingCasesWithUpdateDescriptionAction(SearchQuery);
        var matches = await action.Execute(dc, ct);
        return await BuildCaseModelsAsync(dc, matches, static (record, match, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { match.SnippetContent }.FilterValid(query), UpdateDescription = match.MatchContent }, SearchQuery, ct);
    }

#else
    /// <summary>
    /// Cases whose update description matches (FTS_EntityUpdate column 0).
    /// </summary>
    private async Task<ISet<CaseSearchListModel>> ResolveCasesWithMatchingUpdateDescriptionAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await MatchingRows(dc.Set<FTS_EntityUpdate>())
            .Join(dc.Set<Data.Entities.SRUpdate>().Where(update => update.SrId.HasValue), fts => fts.RowId, update => update.Id, (fts, update) => new { fts, update.SrId })
            .Join(dc.Set<SR>().Where(sr => !sr.SyncStatus.HasFlag(DataSyncStatus.IsReference)), it => it.SrId!.Value, sr => sr.Id, (it, sr) => new { it.fts, CaseId = sr.Id })
            .OrderByDescending(it => it.fts.Rank)
            .Take(AppConstants.SqliteInChunkSize)
            .Select(it => new RelatedCaseMatch(it.CaseId, it.fts.Rank, DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
            .AsNoTracking()
            .ToListAsync(ct);

        return await BuildCaseModelsAsync(dc, matches, static (record, match, query) => new CaseSearchListModel(record.Id, record.Number) { FieldSnippets = new[] { match.Snippet }.FilterValid(query), UpdateDescription = match.Match }, SearchQuery, ct);
    }
#endif

    /// <summary>
    /// Turns attribute matches into list models: keeps the best 100 ranked matches with distinct
    /// case ids, loads the case numbers and attribute names, and builds one model per match whose
    /// case and attribute still exist.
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
        // The attribute's name is handed to createModel, as GetMatchingCasesAction.CaseIconsAndAttributeExecute.cs does.
        var attributeIds = topMatches.Select(it => it.AttributeId).Distinct().ToList();
        var attributes = await dc.Set<EavAttribute>().Where(attribute => attributeIds.Contains(attribute.Id)).Select(attribute => new { attribute.Id, attribute.Name }).AsNoTracking().ToDictionaryAsync(attribute => attribute.Id, attribute => attribute.Name, ct);
        // Matches whose case or attribute was not returned by the lookups yield null and are dropped by OfType.
        return topMatches.Select(match => cases.TryGetValue(match.CaseId, out var record) && attributes.TryGetValue(match.AttributeId, out var attributeName) ? createModel(record, attributeName, match, searchQuery) : default).OfType<CaseSearchListModel>().ToHashSet();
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
        return await dc.Set<SR>().AsNoTracking().Where(sr => ids.Contains(sr.Id)).Select(sr => new CaseRecord(sr.Id, sr.Number)).ToDictionaryAsync(record => record.Id, ct);
    }

    private sealed record CaseRecord(long Id, string Number);

    private sealed record CaseIconRecord(long Id, SRCategory Category, int PriorityColor, bool IsOpen);
}
