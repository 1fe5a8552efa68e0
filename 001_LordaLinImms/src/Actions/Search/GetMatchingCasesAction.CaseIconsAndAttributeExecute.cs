namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingCasesAction : SearchAction, IDataAction<ICollection<CaseSearchListModel>>
{
#if CASE_ATTRIBUTE_EXECUTE_COPY // other version: nothing calls this ExecuteAsync (GetMatchingCasesAction.cs's BuildCaseAttributeModelsAsync does the job)
    private async Task<ISet<CaseSearchListModel>> ExecuteAsync(
        Func<CaseRecord, string, AttributeCaseMatch, string, CaseSearchListModel> createModel,
        DbContext dc, IReadOnlyCollection<AttributeCaseMatch> matches, string searchQuery,
        CancellationToken ct = default)
    {
        // An empty input returns an empty set without querying the database.
        if (matches.Count == 0) return new HashSet<CaseSearchListModel>();

        // Keeps at most 100 matches, ranked by Rank, with one per case, so each case is listed
        // once.
        var topMatches = matches.TakeTopDistinctBy(it => it.Rank, it => it.CaseId, limit: 100);
        var caseIds = topMatches.Select(it => it.CaseId).Distinct().ToList();
        var attributeIds = topMatches.Select(it => it.AttributeId).Distinct().ToList();

        var cases = await ResolveCaseRecordsAsync(dc, caseIds, ct);
        // None of the matched cases could be resolved, so the attribute lookup is skipped.
        if (cases.Count == 0) return new HashSet<CaseSearchListModel>();

        var attributes = await dc.Set<EavAttribute>()
            .Where(attribute => attributeIds.Contains(attribute.Id))
            .Select(attribute => new { attribute.Id, attribute.Name })
            .AsNoTracking()
            .ToDictionaryAsync(attribute => attribute.Id, attribute => attribute.Name, ct);

        // A missing case or attribute name is passed to createModel as null. OfType drops any null
        // models it returns.
        return topMatches
            .Select(it => createModel(cases.GetValueOrDefault(it.CaseId)!, searchQuery,
                it, attributes.GetValueOrDefault(it.AttributeId)!))
            .OfType<CaseSearchListModel>()
            .ToHashSet();
    }

#endif

    public static async Task PopulateCaseIconsAsync(DbContext dc, ICollection<CaseSearchListModel> matchingCases,
        CancellationToken ct = default)
    {
        if (matchingCases.Count == 0) return;
        var matchingCaseIds = matchingCases.Select(model => model.Id).ToHashSet();
        var notOpenStateLogicalTypes = SRState.NotOpenStateLogicalSet;
        var caseIcons = new Dictionary<long, CaseIconRecord>();

        // Each chunk goes into one query together with the not-open state set, so the set's size
        // is passed in to leave room for those parameters. Cases missing from the results get no
        // icon data.
        foreach (var chunk in SqliteParameterChunker.Chunk(matchingCaseIds, notOpenStateLogicalTypes.Count))
            foreach (var record in await dc.Set<SR>().Where(sr => chunk.Contains(sr.Id))
                .Select(sr => new CaseIconRecord(sr.Id, sr.Category,
                    sr.Priority != null ? sr.Priority.Color : 0,
                    sr.StateId.HasValue && !sr.State!.Logicals.Any(logical =>
                        notOpenStateLogicalTypes.Contains(logical.Kind))))
                .AsNoTracking()
                .ToListAsync(ct))
                caseIcons[record.Id] = record;

        var instanceSetting = await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);
        foreach (var matchingCase in matchingCases)
            if (caseIcons.TryGetValue(matchingCase.Id, out var iconRecord))
            {
                var iconState = CaseCategoryIconStateFactory.FromOpenState(iconRecord.Category,
                    instanceSetting, iconRecord.IsOpen);
                matchingCase.CategoryType = iconRecord.Category?.Type;
                matchingCase.CategoryIconKind = iconState.CategoryIconKind;
                matchingCase.PriorityArgbColor = iconRecord.PriorityColor.ToArgbColor();
            }
    }
}
