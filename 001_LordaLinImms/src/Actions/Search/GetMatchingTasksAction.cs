using LordaLin.Imms.Actions.Search.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingTasksAction(string searchQuery, char[]? delimiters = null)
    : SearchAction(searchQuery, delimiters) , IDataAction<ICollection<TaskSearchListModel>>
{
    private const string TypeName = nameof(GetMatchingTasksAction);
    private readonly ILogger logger = Logging.GetLogger<GetMatchingTasksAction>();

    public async Task<ICollection<TaskSearchListModel>> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();
        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        var anyTasks = await dc.Set<ImmsTask>().AnyAsync(ct);
        if (!anyTasks)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
                StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
            return [];
        }

        var matchingTasks = await ResolveTasksAsync(dc, ct);
        var directMatchCount = matchingTasks.Count;
        if (matchingTasks.Count == 100)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
                StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
            return matchingTasks;
        }
        matchingTasks.UnionWith(await ResolveTasksWithMatchingDevicesAsync(dc, ct));
        matchingTasks.UnionWith(await ResolveTasksWithMatchingAssetsAsync(dc, ct));
        matchingTasks.UnionWith(await ResolveFormsWithMatchingFormFieldValuesAsync(dc, ct));
        matchingTasks.UnionWith(await ResolveFormWithMatchingFilesAsync(dc, ct));
        matchingTasks.UnionWith(await ResolveAssetsWithMatchingUpdateDescriptionAsync(dc, ct));
        matchingTasks.UnionWith(await ResolveTasksBySubstringAsync(dc,
            matchingTasks.Select(model => model.Id).ToHashSet(),
            100 - directMatchCount, 
            ct));

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
            StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        return matchingTasks;
    }

#if TASK_REVISION_COPY // other version: these resolvers query RevisionValue, TaskAssetRevision, ImmsMediaFile, Revision, TaskType, TaskAsset and use ManySearchListModel, SearchExtensions.WithSnippets and form-result records, none of which this project has; the #else part queries this project's full-text tables as the GetMatchingTasksAction.*.cs pieces do
    private async Task<HashSet<TaskSearchListModel>> ResolveTasksBySubstringAsync(DbContext dc,
        ISet<long> excludedIds, int count, CancellationToken ct)
    {
        return (await dc.Set<ImmsTask>()
            .Include(it => it.TaskType)
            .Include(it => it.Form)
            .Where(it => (it.Name != null && EF.Functions.Like(it.Name, SearchQuery)) ||
                         (it.Form != null && EF.Functions.Like(it.Form.Name, SearchQuery)))
            .Where(it => !excludedIds.Contains(it.Id))
            .OrderByDescending(it => it.UpdatedDate ?? it.CreatedDate)
            .Take(count)
            .ToListAsync(ct))
            .Select(task =>
            {
                TaskSearchListModel model = task.TaskTypeName == "DeviceTask"
                    ? new DeviceTaskSearchListModel(task.Id, task.Name ?? task.Form!.Name)
                    : new PmTaskSearchListModel(task.Id, task.Name ?? task.Form!.Name);
                model.IdSnippets = SearchExtensions.FilterValid(new[] { task.Form?.Name }, SearchQuery);
                model.IsIdentitySubstringMatch = true;
                return model;
            }).ToHashSet();
    }

    private async Task<HashSet<TaskSearchListModel>> ResolveTasksAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await dc.Set<ImmsTask>()
            .AsNoTrackingWithIdentityResolution()
            .Include(it => it.TaskType)
            .Include(it => it.Form)
            .Where(it => it.Name != null)
            .Where( it => EF.Functions.Like(it.Name, SearchQuery) || EF.Functions.Like(it.Form.Name, SearchQuery)
                || EF.Functions.Like(it.Form.Id.ToString(), SearchQuery)
                || EF.Functions.Like(it.Id.ToString(), SearchQuery)).Take(100).ToListAsync(ct);
        return matches.Select(it => it.TaskTypeName == ImmsTaskType.DeviceTaskName
                ? new DeviceTaskSearchListModel(it.Id, it.Name!) : new PmTaskSearchListModel(it.Id, it.Name!) as TaskSearchListModel)
            .ToHashSet();
    }

    private async Task<List<TaskSearchListModel>> ResolveTasksWithMatchingDevicesAsync(DbContext dc,
        CancellationToken ct)
    {
        var matches = await (from task in dc.Set<ImmsTask>().AsNoTrackingWithIdentityResolution()
                .Include(it => it.TaskType)
                .Include(it => it.TaskDevice)
                .ThenInclude(it => it.Device)
                where task.TaskDevice.Device.UniqueIdentifier != null && EF.Functions.Like(task.TaskDevice.Device.UniqueIdentifier, SearchQuery) || (
                    task.TaskDevice.Device.DeviceModelNumber != null && EF.Functions.Like(task.TaskDevice.Device.DeviceModelNumber!, SearchQuery)) || 
                    (task.TaskDevice.Device.DeviceIdNumber != null && EF.Functions.Like(task.TaskDevice.Device.DeviceIdNumber!, SearchQuery)) || 
                    EF.Functions.Like(task.TaskDevice.Device.SerialNumber, SearchQuery)
                select task
        ).Select(it => new
        {
            it.Id,
            it.TaskType.Name,
            TaskName = it.Name,
            DeviceUniqueIdentifier = it.TaskDevice.Device.UniqueIdentifier,
            DeviceSerialNumber = it.TaskDevice.Device.SerialNumber,
            DeviceModelNumber = it.TaskDevice.Device.DeviceModelNumber,
            DeviceIdNumber = it.TaskDevice.Device.DeviceIdNumber,
        }).ToListAsync(ct);
        return matches.Select(match =>
        {
            TaskSearchListModel model = match.Name == ImmsTaskType.DeviceTaskName
                ? new DeviceTaskSearchListModel(match.Id, match.TaskName ?? "")
                : new PmTaskSearchListModel(match.Id, match.TaskName ?? "");
            model.IdSnippets = SearchExtensions.FilterValid(new[]
            {
                match.DeviceSerialNumber, match.DeviceUniqueIdentifier, match.DeviceModelNumber, match.DeviceIdNumber
            }, SearchQuery);
            model.IsIdentitySubstringMatch = true;
            return model;
        }).ToList();
    }

    private async Task<List<TaskSearchListModel>> ResolveTasksWithMatchingAssetsAsync(DbContext dc,
        CancellationToken ct)
    {
        var matches = await (from task in dc.Set<ImmsTask>().AsNoTrackingWithIdentityResolution()
                .Include(it => it.TaskType)
                .Include(it => it.TaskAsset)
                .ThenInclude(it => it.Asset)
                where task.TaskAsset.Asset.UniqueIdentifier != null && 
                      EF.Functions.Like(task.TaskAsset.Asset.UniqueIdentifier, SearchQuery)
                      || (task.TaskAsset.Asset.AssetId != null &&
                          EF.Functions.Like(task.TaskAsset.Asset.AssetId!, SearchQuery))
                      || EF.Functions.Like(task.TaskAsset.Asset.SerialNumber, SearchQuery)
                select task
        ).Select(it => new
        {
            Id = it.Id,
            Name = it.TaskType.Name,
            TaskName = it.Name,
            DeviceUniqueIdentifier = it.TaskAsset.Asset.UniqueIdentifier,
            DeviceSerialNumber = it.TaskAsset.Asset.SerialNumber,
            DeviceModelNumber = it.TaskAsset.Asset.AssetId,
        }).ToListAsync(ct);

        return matches.Select(match =>
        {
            TaskSearchListModel model = match.Name == ImmsTaskType.DeviceTaskName
                ? new DeviceTaskSearchListModel(match.Id, match.TaskName ?? "")
                : new PmTaskSearchListModel(match.Id, match.TaskName ?? "");
            model.IdSnippets = SearchExtensions.FilterValid(new[]
            {
                match.DeviceSerialNumber, match.DeviceUniqueIdentifier, match.DeviceModelNumber
            }, SearchQuery);
            return model;
        }).ToList();
    }

    /// <summary>
    /// Uses SQL to resolve all form/task field value matches.
    /// </summary>
    private async Task<HashSet<TaskSearchListModel>> ResolveFormsWithMatchingFormFieldValuesAsync(
        DbContext dc,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        var stringFieldForms = await ResolveFormStringFieldValuesAsync(dc, ct);
        var doubleFieldForms = await ResolveFormDoubleFieldValuesAsync(dc, ct);
        var longFieldForms = await ResolveFormLongFieldValuesAsync(dc, ct);
        var taskAssetRevisionsWithFileMatches = await ResolveFormFileFieldValuesAsync(dc, ct);

        var modelResults = new HashSet<TaskSearchListModel>(stringFieldForms);
        modelResults.UnionWith(doubleFieldForms);
        modelResults.UnionWith(longFieldForms);
        modelResults.UnionWith(taskAssetRevisionsWithFileMatches);
        return modelResults;
    }

    private async Task<List<TaskSearchListModel>> ResolveFormStringFieldValuesAsync(DbContext dc, CancellationToken ct)
    {
        const string nameFunction = "REVERSE";
        const string valueFunction = "GLOB"; // Default to GLOB for right-to-left compatibility (e.g. Arabic)
        var parameters = SearchExtensions.GetGlobReversedCaseInsensitiveLikeParameters(SearchQuery);
        // Raw SQL: the function names and field constants go into the text, the values in as
        // parameters (@value the query, @nameValue its *query* glob reversed).
        var results = await dc.Database.SqlQueryRaw<StringFormAttributeResult>(
            $"""
                SELECT
                rv.TaskId AS TaskId, TaskName, IsDeviceTaskType, FormName, a.Name AS AttributeNameOrKey, s.Name AS Match
                FROM    (SELECT * FROM RevisionValue rv WHERE rv.Deleted = 0) AS rv
                        INNER JOIN RevisionAttribute a ON rv.RevisionId = a.RevisionId
                        INNER JOIN CustomPickListOption s ON rv.AttributeValue = s.Id
                WHERE    a.FormFieldName = '{FormConstants.CustomPickListField}'
                        AND (a.deleted = 0) AND ({nameFunction}(s.Name) {valueFunction} @nameValue OR {valueFunction}(s.Name, @value) = 1)
                        {parameters.AndUnreversedReversed}
                UNION
                SELECT
                rv.TaskId AS TaskId, TaskName, IsDeviceTaskType, FormName, a.Name AS AttributeNameOrKey,
                (CASE WHEN s.Name IS NOT NULL THEN s.Name ELSE null END) AS Match
                FROM    (SELECT * FROM RevisionValue srv WHERE srv.Deleted = 0) AS rv
                        INNER JOIN RevisionAttribute a ON rv.RevisionId = a.RevisionId
                        INNER JOIN StaticPickListOption s ON rv.AttributeValue = s.Id
                WHERE    a.FormFieldName = '{FormConstants.PickListField}'
                        AND (a.deleted = 0) AND ({nameFunction}(s.Name) {valueFunction} @nameValue OR {valueFunction}(s.Name, @value) = 1)
                        {parameters.AndUnreversedReversed}
                UNION
                SELECT
                rv.TaskId AS TaskId, TaskName, IsDeviceTaskType, FormName, a.Name AS AttributeNameOrKey,
                (CASE WHEN rv.StringValue IS NOT NULL THEN rv.StringValue ELSE null END) AS Match
                FROM    (SELECT * FROM RevisionValue rv WHERE rv.Deleted = 0) AS rv
                        INNER JOIN RevisionAttribute a ON rv.RevisionId = a.RevisionId
                WHERE    a.FormFieldName IN ('{FormConstants.ShortTextField}', '{FormConstants.LongTextField}')
                        AND (a.deleted = 0) AND ({nameFunction}(rv.StringValue) {valueFunction} @nameValue OR {valueFunction}(rv.StringValue, @value) = 1)
                        {parameters.AndUnreversedReversed}
                UNION
                    SELECT
                    rv.TaskId AS TaskId, TaskName, IsDeviceTaskType, FormName, a.Name AS AttributeNameOrKey, s.Value AS Match
                        FROM    (SELECT * FROM RevisionValue rv WHERE rv.Deleted = 0) AS rv
                            INNER JOIN RevisionAttribute a ON rv.RevisionId = a.RevisionId
                            INNER JOIN Setting s ON rv.AttributeValue = s.Id
                        WHERE    a.FormFieldName IN ('{FormConstants.PictureField}', '{FormConstants.FileField}') AND (a.deleted = 0)
                                AND ({nameFunction}(rv.StringValue) {valueFunction} @nameValue OR {valueFunction}(rv.StringValue, @value) = 1)
                                {parameters.AndUnreversedReversed}
                UNION
                SELECT
                rv.TaskId AS TaskId, TaskName, IsDeviceTaskType, FormName, a.Name AS AttributeNameOrKey,
                (CASE WHEN rv.StringValue IS NOT NULL THEN rv.StringValue ELSE null END) AS Match
                FROM    (SELECT * FROM RevisionValue rv WHERE rv.Deleted = 0) AS rv
                        INNER JOIN RevisionAttribute a ON rv.RevisionId = a.RevisionId
                WHERE    a.FormFieldName IN ('{FormConstants.SectionFieldName}') AND (a.deleted = 0)
                        AND ({nameFunction}(rv.StringValue) {valueFunction} @nameValue OR {valueFunction}(rv.StringValue, @value) = 1)
                        {parameters.AndUnreversedReversed}
                UNION
                SELECT
                rv.TaskId AS TaskId, TaskName, IsDeviceTaskType, FormName, a.Name AS AttributeNameOrKey,
                (CASE WHEN s.Name IS NOT NULL THEN s.Name ELSE null END) AS Match
                FROM    (SELECT * FROM RevisionValue rv WHERE rv.Deleted = 0) AS rv
                        INNER JOIN RevisionAttribute a ON rv.RevisionId = a.RevisionId
                        INNER JOIN DocumentRepository s ON rv.AttributeValue = s.Id
                WHERE    a.FormFieldName IN ('{FormConstants.DocumentRepositoryField}') AND (a.deleted = 0)
                        AND ({nameFunction}(s.Name) {valueFunction} @nameValue OR {valueFunction}(s.Name, @value) = 1)
                        {parameters.AndUnreversedReversed}
                UNION
                SELECT rv.TaskId AS TaskId, TaskName, IsDeviceTaskType, FormName, a.Name AS AttributeNameOrKey, cf.Code AS Match
                FROM    (SELECT * FROM RevisionValue rv WHERE rv.Deleted = 0) AS rv
                        INNER JOIN RevisionAttribute a ON rv.RevisionId = a.RevisionId
                        INNER JOIN CustomField cf ON rv.AttributeValue = cf.Id
                WHERE   a.FormFieldName = '{FormConstants.CustomField}' AND cf.Code IS NOT NULL
                        AND (a.deleted = 0) AND ({nameFunction}(cf.Code) {valueFunction} @nameValue OR {valueFunction}(cf.Code, @value) = 1)
                        {parameters.AndUnreversedReversed}
                UNION
                SELECT rv.TaskId AS TaskId, TaskName, IsDeviceTaskType, FormName, a.Name AS AttributeNameOrKey, cf.Code AS Match
                FROM    (SELECT * FROM RevisionValue rv WHERE rv.Deleted = 0) AS rv
                        INNER JOIN RevisionAttribute a ON rv.RevisionId = a.RevisionId
                        INNER JOIN CustomField cf ON rv.AttributeValue = cf.Id
                WHERE   a.FormFieldName = '{FormConstants.ContentField}' AND cf.Code IS NOT NULL
                        AND (a.deleted = 0) AND ({nameFunction}(cf.Code) {valueFunction} @nameValue OR {valueFunction}(cf.Code, @value) = 1)
                        {parameters.AndUnreversedReversed}
                UNION
                SELECT rv.TaskId AS TaskId, TaskName, IsDeviceTaskType, FormName, a.Name AS AttributeNameOrKey, cf.Name AS Match
                FROM    (SELECT * FROM RevisionValue rv WHERE rv.Deleted = 0) AS rv
                        INNER JOIN RevisionAttribute a ON rv.RevisionId = a.RevisionId
                        INNER JOIN CustomField cf ON rv.AttributeValue = cf.Id
                WHERE   a.FormFieldName = '{FormConstants.CustomField}' AND cf.Code IS NULL
                        AND (a.deleted = 0) AND ({nameFunction}(cf.Name) {valueFunction} @nameValue OR {valueFunction}(cf.Name, @value) = 1)
                        {parameters.AndUnreversedReversed}
                UNION
                SELECT rv.TaskId AS TaskId, TaskName, IsDeviceTaskType, FormName, a.Name AS AttributeNameOrKey, cf.Name AS Match
                FROM    (SELECT * FROM RevisionValue rv WHERE rv.Deleted = 0) AS rv
                        INNER JOIN RevisionAttribute a ON rv.RevisionId = a.RevisionId
                        INNER JOIN CustomField cf ON rv.AttributeValue = cf.Id
                WHERE   a.FormFieldName = '{FormConstants.ContentField}' AND cf.Code IS NULL
                        AND (a.deleted = 0) AND ({nameFunction}(cf.Name) {valueFunction} @nameValue OR {valueFunction}(cf.Name, @value) = 1)
                        {parameters.AndUnreversedReversed}
                """, new Microsoft.Data.Sqlite.SqliteParameter("@value", SearchQuery), new Microsoft.Data.Sqlite.SqliteParameter("@nameValue", new string($"*{SearchQuery}*".Reverse().ToArray()))).ToListAsync(ct);

        var textFieldMatches = results
            .Select(it => new FormTaskStringFieldValueResult(it.Id, it.TaskName, it.IsDeviceTaskType,
                it.FormName, it.AttributeNameOrKey, it.Match))
            .ToHashSet();
        var resultsByRevisionValueName = textFieldMatches
            .GroupBy(it => it.Id)
            .ToDictionary(it => it.Key, it => it.ToList());
        return (from l in resultsByRevisionValueName
                let result = l.Value.First()
                let match = result.Match
                let commonSearchTerms =  parameters.All
                    .Except(parameters.AllPrefixedSuffixed).ToArray()
                let prefix = parameters.Prefix
                let suffix = parameters.Suffix
                let matches = l.Value
                let firstMatch = l.Value.First()
                let taskName = firstMatch.TaskName ?? firstMatch.FormName
                let taskType = !firstMatch.IsDeviceTaskType ? "PM" : "Device"
                let attributeNames = l.Value
                    .Where(it => it.Match == match)
                    .Select(it => it.AttributeNameOrKey == null ? 
                        $"{it.FormName}:Field" : $"{it.FormName}:{it.AttributeNameOrKey}")
                    .ToArray()
                select SearchExtensions.WithSnippets(
                    l.Value.Count == 1
                        ? (taskType == "Device" ? new DeviceTaskSearchListModel(matches.First().Id, taskName) : new PmTaskSearchListModel(matches.First().Id, taskName) as TaskSearchListModel)
                        : new ManySearchListModel(taskName, $"About {l.Value.Count} {taskType} tasks with forms"),
                    [match], "StringField", attribute: attributeNames,
                    prefix: prefix, suffix: suffix, search: commonSearchTerms)).ToList();
    }
    private async Task<List<TaskSearchListModel>> ResolveFormDoubleFieldValuesAsync(DbContext dc, CancellationToken ct)
    {
        // Raw SQL as in ResolveFormStringFieldValuesAsync; @value is the query as a double (NULL, matching
        // nothing, when it is not a number).
        var results = await dc.Database.SqlQueryRaw<DoubleFormAttributeResult>(
            $"""
             SELECT rv.TaskId AS TaskId, TaskName, IsDeviceTaskType, FormName, a.Name AS AttributeNameOrKey, DoubleValue AS Match
             FROM (SELECT * FROM RevisionValue v WHERE v.Deleted = 0) AS rv
                INNER JOIN RevisionAttribute a ON rv.RevisionId = a.RevisionId
             WHERE a.FormFieldName = '{FormConstants.NumberField}' AND (a.deleted = 0)
                AND rv.DoubleValue = @value {SqliteParameterChunker.ConstructChunkedWhereOrAndClausesForProperty("rv", nameof(FormTaskDoubleFieldValueResult.Id))}
            """, new Microsoft.Data.Sqlite.SqliteParameter("@value", double.TryParse(SearchQuery, out var number) ? number : DBNull.Value)).ToListAsync(ct);
        var filteredResults = results
            .Select(it => new FormTaskDoubleFieldValueResult(it.Id, it.TaskName, it.IsDeviceTaskType,
                it.FormName, it.AttributeNameOrKey, it.Match))
            .ToHashSet();
        var resultsByRevisionValueName = filteredResults
            .GroupBy(it => it.Id)
            .ToDictionary(it => it.Key, it => it.ToList());
        return (from l in resultsByRevisionValueName
            let matches = l.Value
            let firstMatch = matches.First()
            let taskName = firstMatch.TaskName ?? firstMatch.FormName
            let taskType = !firstMatch.IsDeviceTaskType ? "PM" : "Device"
            let match = firstMatch.Match
                        let attributeNames = l.Value.Where(it => it.Match == match)
                    .Select(it => it.AttributeNameOrKey == null ? 
                        $"{it.FormName}:Field" : $"{it.FormName}:{it.AttributeNameOrKey}").ToArray()
            select SearchExtensions.WithSnippets(check: l.Value.Count == 1
                    ? (taskType == "Device" ? new DeviceTaskSearchListModel(matches.First().Id, taskName) : new PmTaskSearchListModel(matches.First().Id, taskName) as TaskSearchListModel)
                    : new ManySearchListModel(taskName, $"About {l.Value.Count} {taskType} tasks with forms"),
                snippets: [match.ToString()!], attribute: attributeNames, factor: "NumberField")).ToList();
    }

    private async Task<List<TaskSearchListModel>> ResolveFormLongFieldValuesAsync(DbContext dc, CancellationToken ct)
    {
        // As above, @value the query as a long.
        var results = await dc.Database.SqlQueryRaw<LongFormAttributeResult>(
            $"""
             SELECT rv.TaskId AS TaskId, TaskName, IsDeviceTaskType, FormName, a.Name AS AttributeNameOrKey, LongValue AS Match
             FROM (SELECT * FROM RevisionValue v WHERE v.Deleted = 0) AS rv
                INNER JOIN RevisionAttribute a ON rv.RevisionId = a.RevisionId
             WHERE a.FormFieldName = '{FormConstants.NumberField}' AND (a.deleted = 0)
             AND rv.LongValue = @value {SqliteParameterChunker.ConstructChunkedWhereOrAndClausesForProperty("rv", nameof(FormTaskLongFieldValueResult.Id))}
             """, new Microsoft.Data.Sqlite.SqliteParameter("@value", long.TryParse(SearchQuery, out var number) ? number : DBNull.Value)).ToListAsync(ct);
        var filteredResults = results
            .Select(it => new FormTaskLongFieldValueResult(it.Id, it.TaskName, it.IsDeviceTaskType,
                it.FormName, it.AttributeNameOrKey, it.Match))
            .ToHashSet();
        var resultsByRevisionValueName = filteredResults
            .GroupBy(it => it.Id)
            .ToDictionary(it => it.Key, it => it.ToList());
        return (from l in resultsByRevisionValueName
            let matches = l.Value
            let firstMatch = matches.First()
            let taskName = firstMatch.TaskName ?? firstMatch.FormName
            let taskType = !firstMatch.IsDeviceTaskType ? "PM" : "Device"
            let match = firstMatch.Match
            let attributeNames = l.Value.Where(it => it.Match == match)
                .Select(it => it.AttributeNameOrKey == null ? 
                    $"{it.FormName}:Field" : $"{it.FormName}:{it.AttributeNameOrKey}").ToArray()
            select SearchExtensions.WithSnippets(l.Value.Count == 1
                    ? (taskType == "Device" ? new DeviceTaskSearchListModel(matches.First().Id, taskName) : new PmTaskSearchListModel(matches.First().Id, taskName) as TaskSearchListModel)
                    : new ManySearchListModel(taskName, $"About {l.Value.Count} {taskType} tasks with forms"),
                snippets: [match.ToString()!], attribute: attributeNames, factor: "NumberField")).ToList();
    }

    private async Task<ISet<TaskSearchListModel>> ResolveFormFileFieldValuesAsync(DbContext dc,CancellationToken ct)
    {
        const string nameFunction = "REVERSE";
        const string valueFunction = "GLOB"; // Default to GLOB for right-to-left compatibility (e.g. Arabic)
        var parameters = SearchExtensions.GetGlobReversedCaseInsensitiveLikeParameters(SearchQuery);
        var results = await dc.Database.SqlQueryRaw<string>(
            $"""
             SELECT   o.Name
             FROM     PdfRepository o
             WHERE   o.Deleted = 0 AND ({nameFunction}(o.Name) {valueFunction} @nameValue OR {valueFunction}(o.Name, @value) = 1)
                     {parameters.AndUnreversedReversed}
             UNION
             SELECT  o.ArchiveFileName
             FROM    ImmsZipArchive o
             WHERE   o.Deleted = 0 AND ({nameFunction}(o.ArchiveFileName) {valueFunction} @nameValue OR {valueFunction}(o.ArchiveFileName, @value) = 1)
                     {parameters.AndUnreversedReversed}
             UNION
             SELECT  o.Name
             FROM    ImmsExcelDocument o
             WHERE   o.Deleted = 0 AND ({nameFunction}(o.Name) {valueFunction} @nameValue OR {valueFunction}(o.Name, @value) = 1)
                     {parameters.AndUnreversedReversed}
             UNION
             SELECT  o.Name
             FROM    ImmsWordDocument o
             WHERE   o.Deleted = 0 AND ({nameFunction}(o.Name) {valueFunction} @nameValue OR {valueFunction}(o.Name, @value) = 1)
                     {parameters.AndUnreversedReversed}
             UNION
             SELECT  o.FileName
             FROM    ImmsMediaFile o
             WHERE   o.Deleted = 0 AND ({nameFunction}(o.FileName) {valueFunction} @nameValue OR {valueFunction}(o.FileName, @value) = 1)
                     {parameters.AndUnreversedReversed}
             UNION
             SELECT  o.StaticFileName
             FROM    RevisionValue o
             WHERE   o.Deleted = 0 AND ({nameFunction}(o.StaticFileName) {valueFunction} @nameValue OR {valueFunction}(o.StaticFileName, @value) = 1)
                     {parameters.AndUnreversedReversed}
             """, new Microsoft.Data.Sqlite.SqliteParameter("@value", SearchQuery), new Microsoft.Data.Sqlite.SqliteParameter("@nameValue", new string($"*{SearchQuery}*".Reverse().ToArray())))
            .ToListAsync(cancellationToken: ct);
        var propertyNames = results
            .Select(it => it.ToString()!)
            .ToHashSet();
        // Avoid N+1 loops and reduce database round trips/pressure by iterating with chunking
        var chunks = SqliteParameterChunker.Chunk(propertyNames, ChunkSize);
        var taskAssetRevisionIds = new HashSet<long>();
        foreach (var chunk in chunks)
        {
            ct.ThrowIfCancellationRequested();
            const string valCol = nameof(FormTaskCompletedFileResult.Value);
            var resultsForTaskAssetRevisions =
                await dc.Database.SqlQuery<FormTaskCompletedFileResult>(
                    $"""
                     SELECT     tar.Id AS Id, TaskId, IsDeviceTaskType, FormName, TaskName, f.Name AS {valCol}
                     FROM       TaskAssetRevision tar INNER JOIN
                                 ImmsMediaFile f ON f.TaskAssetRevisionId = tar.Id
                     WHERE      tar.Deleted = 0 AND f.Deleted = 0 {SqliteParameterChunker.ConstructChunkedWhereOrAndClausesForProperty("f", valCol)}
                     """).ToHashSetAsync(ct);
            taskAssetRevisionIds.UnionWith(resultsForTaskAssetRevisions.Select(it => it.Id));
        }

        var formTaskFileValueResults = results
            .Select(value => new FormTaskFileValueResult(value))
            .ToHashSet();
        var resultsByRevisionValueName = formTaskFileValueResults
            .GroupBy(it => it.Value)
            .ToDictionary(it => it.Key, it => it.ToList());
        var modelResults = (from fileNameMatchResult in resultsByRevisionValueName
                let result = fileNameMatchResult.Value.First()
                let match = result.Value
                let commonSearchTerms = parameters.All.Length == 0
                    ? []
                    : parameters.All
                        .Except(parameters.AllPrefixedSuffixed).ToArray()
                let prefix = parameters.Prefix
                let suffix = parameters.Suffix
                select SearchExtensions.WithSnippets(
                    new ManySearchListModel(result.Value.CoerceValid(), $"About {fileNameMatchResult.Key} tasks with files" ),
                    [result.Value], "FileField",
                    prefix: prefix, suffix: suffix, search: commonSearchTerms)).ToList();
        return modelResults.ToHashSet();
    }


    private async Task<ISet<TaskSearchListModel>> ResolveFormWithMatchingFilesAsync(DbContext dc,
        CancellationToken ct)
    {
        var results = await dc.Database.SqlQueryRaw<TaskSearchListModel>(
            $"""
             SELECT      i.TaskId AS Id, IsDeviceTaskType AS Name, TaskName AS TaskName, NULL AS IdSnippets, i.FileName AS FieldSnippets, 'FileName' AS FileField, null AS FileAttributeName,
                         null AS LongAttributeName, null AS LongField, false AS IsIdentitySubstringMatch, 0 AS OtherPriority
             FROM        (SELECT * FROM TaskAssetRevision r WHERE (r.Deleted = 0)) AS r
                         INNER JOIN (SELECT * FROM ImmsMediaFile f WHERE (f.Deleted = 0 AND f.FileName GLOB '*' || @value || '*')) AS i ON r.Id = i.TaskAssetRevisionId AND i.FileName GLOB '*' || @value || '*'

             UNION
             SELECT      rv.TaskId AS Id, IsDeviceTaskType AS Name, TaskName AS TaskName, NULL AS IdSnippets, rv.StaticFilename AS FieldSnippets, 'StaticFilename' AS FileField,
                         null AS FileAttributeName, null AS LongAttributeName, null AS LongField, false AS IsIdentitySubstringMatch, 0 AS OtherPriority
             FROM        (SELECT * FROM RevisionValue rv WHERE (rv.Deleted = 0 AND rv.StaticFileName GLOB '*' || @value || '*')) AS rv

             UNION
             SELECT      rv.TaskId AS TaskId, IsDeviceTaskType AS Name, TaskName AS TaskName, NULL AS IdSnippets, s.Value AS FieldSnippets, 'Name' AS FileField, ra.Name AS FileAttributeName,
                         null AS LongAttributeName, null AS LongField, false AS IsIdentitySubstringMatch, (CASE WHEN value = s.Value THEN 0 ELSE 1 END) AS OtherPriority
             FROM        (SELECT * FROM RevisionAttribute WHERE (FormFieldName = 'Picture' OR FormFieldName = 'File') AND Deleted = 0) AS ra
                         INNER JOIN (SELECT * FROM RevisionValue rv WHERE rv.Deleted = 0) AS rv ON ra.Id = rv.RevisionAttributeId
                         INNER JOIN Setting s ON rv.AttributeValue = s.Id AND s.Key = 'TaskAssetRevisionFile'
             WHERE       (ra.Deleted = 0 AND ra.FormFieldName IN ('Picture', 'File'))
                         AND (REVERSE(s.Description) GLOB REVERSE('*' || @value || '*') OR REVERSE(s.Value) GLOB REVERSE('*' || @value || '*'))

             UNION
             SELECT      rv.TaskId AS TaskId, IsDeviceTaskType AS Name, TaskName AS TaskName, NULL AS IdSnippets, e.Name AS FieldSnippets, 'ExcelFile' AS FileField, ra.Name AS FileAttributeName,
                         null AS LongAttributeName, null AS LongField, false AS IsIdentitySubstringMatch, (CASE WHEN value = e.Name THEN 0 ELSE 1 END) AS OtherPriority
             FROM        (SELECT * FROM RevisionAttribute WHERE FormFieldName = 'ExcelFile' AND Deleted = 0) AS ra
                         INNER JOIN (SELECT * FROM RevisionValue rv WHERE rv.Deleted = 0) AS rv ON ra.Id = rv.RevisionAttributeId
                         INNER JOIN (SELECT * FROM RevisionExcelFile REF WHERE REF.Deleted = 0) AS ref ON rv.Id = ref.RevisionValueId
                         INNER JOIN (SELECT * FROM ImmsExcelDocument e WHERE e.Deleted = 0) AS e ON ref.ImmsExcelDocumentId = e.Id AND e.Name GLOB '*' || @value || '*'

             UNION
             SELECT      rv.TaskId AS TaskId, IsDeviceTaskType AS Name, TaskName AS TaskName, NULL AS IdSnippets, w.Name AS FieldSnippets, 'WordFile' AS FileField, ra.Name AS FileAttributeName,
             null AS LongAttributeName, null AS LongField, false AS IsIdentitySubstringMatch, (CASE WHEN value = w.Name THEN 0 ELSE 1 END) AS OtherPriority
             FROM        (SELECT * FROM RevisionAttribute WHERE FormFieldName = 'WordFile' AND Deleted = 0) AS ra
                         INNER JOIN (SELECT * FROM RevisionValue rv WHERE rv.Deleted = 0) AS rv ON ra.Id = rv.RevisionAttributeId
                         INNER JOIN (SELECT * FROM RevisionWordFile REF WHERE REF.Deleted = 0) AS ref ON rv.Id = ref.RevisionValueId
                         INNER JOIN (SELECT * FROM ImmsWordDocument e WHERE e.Deleted = 0) AS w ON ref.ImmsWordDocumentId = w.Id AND w.Name GLOB '*' || @value || '*'

             UNION
             SELECT      rv.TaskId AS TaskId, IsDeviceTaskType AS Name, TaskName AS TaskName, NULL AS IdSnippets, p.Name AS FieldSnippets, 'PdfFile' AS FileField, ra.Name AS FileAttributeName,
             null AS LongAttributeName, null AS LongField, false AS IsIdentitySubstringMatch, (CASE WHEN value = p.Name THEN 0 ELSE 1 END) AS OtherPriority
             FROM        (SELECT * FROM RevisionAttribute WHERE FormFieldName = 'PdfFile' AND Deleted = 0) AS ra
                         INNER JOIN (SELECT * FROM RevisionValue rv WHERE rv.Deleted = 0) AS rv ON ra.Id = rv.RevisionAttributeId
                         INNER JOIN (SELECT * FROM RevisionPdfFile REF WHERE REF.Deleted = 0) AS ref ON rv.Id = ref.RevisionValueId
                         INNER JOIN (SELECT * FROM PdfRepository p WHERE p.Deleted = 0) AS p ON ref.PdfRepositoryId = p.Id AND p.Name GLOB '*' || @value || '*'

             UNION
             SELECT      taskId AS Id, IsDeviceTaskType AS Name, TaskName AS TaskName, NULL AS IdSnippets, fileName AS FieldSnippets, 'FileName' AS FileField, 'CompletedFile' AS FileAttributeName,
             null AS LongAttributeName, null AS LongField, false AS IsIdentitySubstringMatch, (CASE WHEN value = fileName THEN 0 ELSE 1 END) AS OtherPriority
             FROM        (SELECT * FROM TaskAssetRevision tar WHERE tar.Deleted = 0) AS tar
             INNER JOIN ImmsMediaFile f ON tar.Id = f.TaskAssetRevisionId
             WHERE       (f.Deleted = 0) AND (f.FileName GLOB '*' || @value || '*')
             ORDER BY OtherPriority
             """, new Microsoft.Data.Sqlite.SqliteParameter("@value", SearchQuery)).ToHashSetAsync(ct);

        var resultsByTask = results.GroupBy(it => it.Id)
            .ToList();
        return resultsByTask
            .Select(it =>
            {
                var firstFileMatch = it.First();
                var taskName = firstFileMatch.TaskName ?? "";
                var taskType = firstFileMatch.Name == "1" ? "Device" : "PM";
                var isDefaultFileFormField = it.First().FileField is "File" or "Picture" or "PdfFile" or "WordFile" or "ExcelFile";
                var match = firstFileMatch.FileField == "FileName"
                    ? firstFileMatch.FieldSnippetsCleaned.FirstOrValue()
                    : firstFileMatch.FileField;
                
                // Segment according to relevance criteria: FormFieldValue-based (default) vs Form Field Name-based (custom)
                var formFieldValueSnippets = it.Where(n => n.FileField == "FileName" || isDefaultFileFormField)
                    .Select(n => n.FieldSnippetsCleaned.FirstOrValue())
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .Distinct()
                    .ToArray();
                var formFieldNameAttributeNames = it.Where(n => !(n.FileField == "FileName" || isDefaultFileFormField))
                    .Select(n => n.IsUnknownFileFieldName
                        ? n.FileField
                        : $"{n.FormName}:{n.FileAttributeName}")
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .Distinct()
                    .ToArray();
                
                return SearchExtensions.WithSnippets(
                    it.Count() == 1
                        ? (taskType == "Device" ? new DeviceTaskSearchListModel(firstFileMatch.Id, taskName) : new PmTaskSearchListModel(firstFileMatch.Id, taskName) as TaskSearchListModel)
                        : new ManySearchListModel(taskName, $"About {it.Count()} {taskType} tasks with files"),
                    snippets: formFieldValueSnippets.Any() ? formFieldValueSnippets : [match],
                    attribute: formFieldNameAttributeNames,
                    fileField: isDefaultFileFormField ? "Name" : "FileField",
                    isIdentitySubstringMatch: false,
                    longField: null,
                    longAttributeName: null
                );
            }).ToHashSet();
    }

    private async Task<List<TaskSearchListModel>> ResolveAssetsWithMatchingUpdateDescriptionAsync(DbContext dc,
        CancellationToken ct)
    {
        var result = await (from a in dc.Set<Asset>().Include(it => it.TaskAsset).ThenInclude(it => it.Task).ThenInclude(it => it.TaskType).ThenInclude(it => it.Form)
                    .Include(it => it.TaskAsset)
                    .ThenInclude(it => it.TaskAssetRevisions)
                    .ThenInclude(it => it.UpdateAssetForm)
                    .Include(it => it.TaskAsset)
                    .ThenInclude(it => it.TaskAssetRevisions).ThenInclude(it => it.RevisionValues)
                    .ThenInclude(it => it.RevisionAttribute)
                    .AsNoTrackingWithIdentityResolution()
                    .Where(it => (it.Name != null && it.Name != it.UniqueIdentifier)
                                 || it.SerialNumber != it.UniqueIdentifier
                                 || (it.AssetId != null && it.AssetId != it.UniqueIdentifier))
                where a.UniqueIdentifier != null && a.UniqueIdentifier != string.Empty
                from matchingAsset in dc.Set<Asset>()
                .Include(it => it.TaskAsset).ThenInclude(it => it.Task).ThenInclude(it => it.TaskType).ThenInclude(it => it.Form)
                .Include(it => it.TaskAsset)
                .ThenInclude(it => it.TaskAssetRevisions)
                .ThenInclude(it => it.UpdateAssetForm)
                .Include(it => it.TaskAsset)
                .ThenInclude(it => it.TaskAssetRevisions).ThenInclude(it => it.RevisionValues).ThenInclude(it => it.RevisionAttribute)
                .AsNoTrackingWithIdentityResolution()
                .Where(it => it.Id == a.Id)
                .Select(it => new
                {
                    it.TaskAsset,
                    it.Name,
                    it.UniqueIdentifier,
                    it.SerialNumber,
                    it.AssetId,
                })
                let regexPattern = $@"\b{SearchQuery}\b"
                where  Regex.IsMatch(matchingAsset.Name ?? string.Empty, regexPattern)
                                    || Regex.IsMatch(matchingAsset.UniqueIdentifier ?? string.Empty, regexPattern)
                                    || Regex.IsMatch(matchingAsset.SerialNumber ?? string.Empty, regexPattern)
                                    || Regex.IsMatch(matchingAsset.AssetId ?? string.Empty, regexPattern)
                select new
                {
                    matchingAsset.TaskAsset.Id,
                    TaskId = matchingAsset.TaskAsset.Task.Id,
                    TaskTypeName = matchingAsset.TaskAsset.Task.TaskType.Name,
                    matchingAsset.TaskAsset.Task.Name,
                    Form = matchingAsset.TaskAsset.Task.Form,
                    AssetUniqueIdentifier = matchingAsset.UniqueIdentifier,
                    AssetSerialNumber = matchingAsset.SerialNumber,
                    AssetAssetId = matchingAsset.AssetId,
                    Revisions = matchingAsset.TaskAsset.TaskAssetRevisions
                        .Where(it => it.UpdateAssetForm != null && it.RevisionValues.Any(n =>
                                         n.RevisionAttribute.FormFieldName == FormConstants.LongTextField ||
                                         n.RevisionAttribute.FormFieldName == FormConstants.ShortTextField))
                        .Select(it => new
                        {
                            it.Form.Name,
                            RevisionValues = it.RevisionValues.Where(n =>
                                    n.RevisionAttribute.FormFieldName == FormConstants.LongTextField ||
                                    n.RevisionAttribute.FormFieldName == FormConstants.ShortTextField)
                                .Select(n => new { n.RevisionAttribute.FormFieldName, n.StringValue })
                        })
                        .ToArray()
                }).Take(100).ToListAsync(ct);
        return result.Select(match =>
        {
            var sanitizedSearchPattern = Regex.Unescape(SearchQuery);
            var isRightToLeftSearch = SearchExtensions.IsRightToLeftText(sanitizedSearchPattern, out var searchPattern);
            var commonParameters = SearchExtensions.GetGlobCaseInsensitiveLikeParameters(sanitizedSearchPattern);
            var searchTerms = isRightToLeftSearch
                ? commonParameters.RightToLeftSearchAll
                : commonParameters.LeftToRightSearchAll;
            var optimizedSnippetTerm = isRightToLeftSearch
                ? commonParameters.RightToLeftOptimalMatchTerm
                : commonParameters.LeftToRightOptimalMatchTerm;
            var stringValue = string.Concat(match.Revisions.SelectMany(it => it.RevisionValues)
                .Select(it => it.StringValue).Where(it => !string.IsNullOrWhiteSpace(it)));
            var snippetRegex =
                $@"(?:(?!{SentenceEndingPunctuationAlternation}).){{0,30}}{ExtendedOptimalRegex(searchPattern)}[^{SentenceEndingPunctuation}]{{0,60}}[{SentenceEndingPunctuation}]?";
            var stringSnippets = string.IsNullOrWhiteSpace(stringValue)
                ? []
                : Regex.Matches(stringValue, snippetRegex, RegexOptions.IgnoreCase)
                    .Where(it => it.Success && !string.IsNullOrWhiteSpace(it.Value))
                    .Select(it => it.Value)
                    .ToArray();

            TaskSearchListModel model = match.TaskTypeName == ImmsTaskType.DeviceTaskName
                ? new DeviceTaskSearchListModel(match.Id, match.Name ?? match.Form.Name)
                : new PmTaskSearchListModel(match.Id, match.Name ?? match.Form.Name);
            model.IdSnippets =
                SearchExtensions.FilterValid(
                    [match.AssetAssetId, match.AssetSerialNumber, match.AssetUniqueIdentifier,],
                    SearchQuery);
            model.FieldSnippets = stringSnippets.Length == 0
                ? [stringValue[..Math.Min(60, stringValue.Length)]]
                : stringSnippets;
            model.SearchTerms = isRightToLeftSearch || searchTerms.Length == 0
                ? [optimizedSnippetTerm]
                : searchTerms;
            return model;
        }).ToList();
    }

    /// <summary>
    /// Uses SQL to resolve all tasks with matching well known asset field attribute values.
    /// With chunking to avoid exceeding the SQLite SQL variables limit.
    /// </summary>
    private static async Task<HashSet<long>> ResolveTasksWithWellKnownAssetFieldValuesAsync(DbContext dc,
        List<(long Id, long TaskId)> tasksWithoutFormData, CancellationToken ct)
    {
        if (tasksWithoutFormData.Count == 0)
        {
            return new HashSet<long>();
        }
        var formAttributeIdMaps = await GetTaskFormAttributeIdsAsync(dc, tasksWithoutFormData, ct);

        return formAttributeIdMaps
            .Where(it => it.Value.Count > 0)
            .Select(it => it.Key).ToHashSet();
    }

    private static async Task<Dictionary<long, List<long>>> GetTaskFormAttributeIdsAsync(DbContext dc,
        List<(long Id, long TaskId)> tasksWithoutFormData, CancellationToken ct)
    {
        var revisionAttributes = await ToChunkedListAsync(
            tasksWithoutFormData.Select(it => it.TaskId).ToHashSet(),
            keys => dc.Set<Revision>().FromSqlInterpolated(
                    $"""
                    SELECT DISTINCT r.TaskId AS Id, ra.Id AS AttributeId
                    FROM (SELECT * FROM Revision r WHERE r.Deleted = 0 AND r.UpdateLocationFormVersion = 2) AS r INNER JOIN
                          (SELECT * FROM RevisionAttribute ra WHERE ra.Deleted = 0 AND ra.FormFieldName = {FormConstants.NameField}) AS ra ON r.Id = ra.RevisionId
                    WHERE (ra.Deleted = 0) {SqliteParameterChunker.ConstructChunkedWhereOrAndClausesForProperty("r", "Id")}
                    """)
                .Select(it => new { RevisionId = it.TaskId, AttributeId = it.RevisionAttributes.First().Id }),
            ct);

        var revisionAttributeIdsDict = revisionAttributes
            .GroupBy(it => it.RevisionId)
            .ToDictionary(it => it.Key, it => it.Select(s => s.AttributeId).ToList());

        var resultsDict = new Dictionary<long, List<long>>();

        foreach (var task in tasksWithoutFormData.Where(it => revisionAttributeIdsDict.ContainsKey(it.TaskId)))
        {
            if (revisionAttributeIdsDict.TryGetValue(task.TaskId, out var value))
            {
                resultsDict.TryAdd(task.Id, value);
            }
        }

        return resultsDict;
    }

    private static async Task<List<TValue>> ToChunkedListAsync<TKey, TValue>(IEnumerable<TKey> keys,
        Func<HashSet<TKey>, IQueryable<TValue>> queryFactory, CancellationToken ct)
    {
        var results = new List<TValue>();
        var chunks = SqliteParameterChunker.Chunk(keys.Distinct(), 0);

        foreach (var chunk in chunks)
        {
            ct.ThrowIfCancellationRequested();
            var chunkedQuery = queryFactory(chunk);
            results.AddRange(await chunkedQuery.ToListAsync(ct));
        }

        return results;
    }
#else
    private async Task<HashSet<TaskSearchListModel>> ResolveTasksBySubstringAsync(DbContext dc,
        ISet<long> excludedIds, int count, CancellationToken ct)
    {
        // GetMatchingTasksAction.SubstringExecute.cs holds this search on the task's form name.
        return await ExecuteAsync(dc, count, excludedIds, ct);
    }

    /// <summary>
    /// Tasks whose form matches on name or description (FTS_WorkForm columns 0-1), the best 100 by
    /// rank.
    /// </summary>
    private async Task<HashSet<TaskSearchListModel>> ResolveTasksAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await MatchingRows(dc.Set<FTS_WorkForm>())
            .Join(dc.Set<ImmsTask>().Where(task => !task.SyncStatus.HasFlag(DataSyncStatus.IsReference)).Where(task => task.FormId.HasValue), fts => fts.RowId, task => task.FormId!.Value, (fts, task) => new { fts, TaskId = task.Id })
            .OrderByDescending(it => it.fts.Rank)
            .Take(100)
            .Select(it => new FormTaskMatch(it.TaskId, it.fts.Rank, DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "1", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize), DataContext.Snippet(it.fts.Match, "1", string.Empty, string.Empty, string.Empty, SnippetSize)))
            .AsNoTracking()
            .ToListAsync(ct);

        return await BuildTaskModelsAsync(dc, matches, match => match.TaskId, match => match.Rank, (model, match) =>
        {
            model.IdSnippets = new[] { match.NameSnippet }.FilterValid(SearchQuery);
            model.FieldSnippets = new[] { match.DescriptionSnippet }.FilterValid(SearchQuery);
        }, ct);
    }

    /// <summary>
    /// Tasks on a device whose name matches (FTS_Device column 0, as the other searches name it).
    /// </summary>
    private async Task<List<TaskSearchListModel>> ResolveTasksWithMatchingDevicesAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await MatchingRows(dc.Set<FTS_Device>(), GetSearchQueryForColumns(["name"]))
            .Join(dc.Set<ImmsTask>().Where(task => !task.SyncStatus.HasFlag(DataSyncStatus.IsReference)).Where(task => task.DeviceId.HasValue), fts => fts.RowId, task => task.DeviceId!.Value, (fts, task) => new { fts, TaskId = task.Id })
            .OrderByDescending(it => it.fts.Rank)
            .Take(AppConstants.SqliteInChunkSize)
            .Select(it => new TaskMatch(it.TaskId, it.fts.Rank, DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
            .AsNoTracking()
            .ToListAsync(ct);

        return (await BuildTaskModelsAsync(dc, matches, match => match.TaskId, match => match.Rank, (model, match) =>
        {
            model.FieldSnippets = new[] { match.Snippet }.FilterValid(SearchQuery);
            model.DeviceName = match.Match;
        }, ct)).ToList();
    }

    /// <summary>
    /// Tasks on an asset whose name, tag or serial number matches (FTS_Asset columns 0-2).
    /// </summary>
    private async Task<List<TaskSearchListModel>> ResolveTasksWithMatchingAssetsAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await MatchingRows(dc.Set<FTS_Asset>(), GetSearchQueryForColumns(["name", "tag", "serialNum"]))
            .Join(dc.Set<ImmsTask>().Where(task => !task.SyncStatus.HasFlag(DataSyncStatus.IsReference)).Where(task => task.AssetId.HasValue), fts => fts.RowId, task => task.AssetId!.Value, (fts, task) => new { fts, TaskId = task.Id })
            .OrderByDescending(it => it.fts.Rank)
            .Take(AppConstants.SqliteInChunkSize)
            .Select(it => new AssetTaskMatch(it.TaskId, it.fts.Rank, DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "1", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "2", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize), DataContext.Snippet(it.fts.Match, "1", string.Empty, string.Empty, string.Empty, SnippetSize), DataContext.Snippet(it.fts.Match, "2", string.Empty, string.Empty, string.Empty, SnippetSize)))
            .AsNoTracking()
            .ToListAsync(ct);

        return (await BuildTaskModelsAsync(dc, matches, match => match.TaskId, match => match.Rank, (model, match) =>
        {
            model.FieldSnippets = new[] { match.NameSnippet, match.TagSnippet, match.SerialNumSnippet }.FilterValid(SearchQuery);
            model.AssetName = match.NameMatch;
            model.AssetTag = match.TagMatch;
            model.AssetSerialNum = match.SerialNumMatch;
        }, ct)).ToList();
    }

    /// <summary>
    /// Joins the string, double, long and file form-field value matches into one set.
    /// </summary>
    private async Task<HashSet<TaskSearchListModel>> ResolveFormsWithMatchingFormFieldValuesAsync(
        DbContext dc,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        var modelResults = new HashSet<TaskSearchListModel>(await ResolveFormStringFieldValuesAsync(dc, ct));
        modelResults.UnionWith(await ResolveFormDoubleFieldValuesAsync(dc, ct));
        modelResults.UnionWith(await ResolveFormLongFieldValuesAsync(dc, ct));
        modelResults.UnionWith(await ResolveFormFileFieldValuesAsync(dc, ct));
        return modelResults;
    }

    // Form-field values of each kind (column 0 of the kind's full-text table), through the form data
    // that holds them to its task; the attribute's name comes from BuildAttributeTaskModelsAsync.
    private async Task<List<TaskSearchListModel>> ResolveFormStringFieldValuesAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await MatchingRows(dc.Set<FTS_WorkFormValueString>())
            .Join(dc.Set<WorkFormValueString>().Where(value => value.FormDataId != null && value.AttributeId != null), fts => fts.RowId, value => value.Id, (fts, value) => new { fts, value })
            .Join(dc.Set<WorkFormData>().Where(data => data.TaskId != null), it => it.value.FormDataId!.Value, data => data.Id, (it, data) => new { it.fts, it.value.AttributeId, data.TaskId })
            .OrderByDescending(it => it.fts.Rank)
            .Take(AppConstants.SqliteInChunkSize)
            .Select(it => new AttributeTaskMatch(it.TaskId!.Value, it.AttributeId!.Value, it.fts.Rank, DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
            .AsNoTracking()
            .ToListAsync(ct);

        return (await BuildAttributeTaskModelsAsync(dc, matches, (model, attributeName, match) =>
        {
            model.FieldSnippets = new[] { attributeName, match.Snippet }.FilterValid(SearchQuery);
            model.StringAttributeName = attributeName;
            model.StringField = match.Match;
        }, ct)).ToList();
    }

    private async Task<List<TaskSearchListModel>> ResolveFormDoubleFieldValuesAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await MatchingRows(dc.Set<FTS_WorkFormValueDouble>())
            .Join(dc.Set<WorkFormValueDouble>().Where(value => value.FormDataId != null && value.AttributeId != null), fts => fts.RowId, value => value.Id, (fts, value) => new { fts, value })
            .Join(dc.Set<WorkFormData>().Where(data => data.TaskId != null), it => it.value.FormDataId!.Value, data => data.Id, (it, data) => new { it.fts, it.value.AttributeId, data.TaskId })
            .OrderByDescending(it => it.fts.Rank)
            .Take(AppConstants.SqliteInChunkSize)
            .Select(it => new AttributeTaskMatch(it.TaskId!.Value, it.AttributeId!.Value, it.fts.Rank, DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
            .AsNoTracking()
            .ToListAsync(ct);

        return (await BuildAttributeTaskModelsAsync(dc, matches, (model, attributeName, match) =>
        {
            model.FieldSnippets = new[] { attributeName, match.Snippet }.FilterValid(SearchQuery);
            model.DoubleAttributeName = attributeName;
            model.DoubleField = match.Match;
        }, ct)).ToList();
    }

    private async Task<List<TaskSearchListModel>> ResolveFormLongFieldValuesAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await MatchingRows(dc.Set<FTS_WorkFormValueLong>())
            .Join(dc.Set<WorkFormValueLong>().Where(value => value.FormDataId != null && value.AttributeId != null), fts => fts.RowId, value => value.Id, (fts, value) => new { fts, value })
            .Join(dc.Set<WorkFormData>().Where(data => data.TaskId != null), it => it.value.FormDataId!.Value, data => data.Id, (it, data) => new { it.fts, it.value.AttributeId, data.TaskId })
            .OrderByDescending(it => it.fts.Rank)
            .Take(AppConstants.SqliteInChunkSize)
            .Select(it => new AttributeTaskMatch(it.TaskId!.Value, it.AttributeId!.Value, it.fts.Rank, DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
            .AsNoTracking()
            .ToListAsync(ct);

        return (await BuildAttributeTaskModelsAsync(dc, matches, (model, attributeName, match) =>
        {
            model.FieldSnippets = new[] { attributeName, match.Snippet }.FilterValid(SearchQuery);
            model.LongAttributeName = attributeName;
            model.LongField = match.Match;
        }, ct)).ToList();
    }

    private async Task<List<TaskSearchListModel>> ResolveFormFileFieldValuesAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await MatchingRows(dc.Set<FTS_EavFile>())
            .Join(dc.Set<WorkFormValueFile>().Where(value => value.FormDataId != null && value.AttributeId != null), fts => fts.RowId, value => value.Id, (fts, value) => new { fts, value })
            .Join(dc.Set<WorkFormData>().Where(data => data.TaskId != null), it => it.value.FormDataId!.Value, data => data.Id, (it, data) => new { it.fts, it.value.AttributeId, data.TaskId })
            .OrderByDescending(it => it.fts.Rank)
            .Take(AppConstants.SqliteInChunkSize)
            .Select(it => new AttributeTaskMatch(it.TaskId!.Value, it.AttributeId!.Value, it.fts.Rank, DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
            .AsNoTracking()
            .ToListAsync(ct);

        return (await BuildAttributeTaskModelsAsync(dc, matches, (model, attributeName, match) =>
        {
            model.FieldSnippets = new[] { attributeName, match.Snippet }.FilterValid(SearchQuery);
            model.FileAttributeName = attributeName;
            model.FileField = match.Match;
        }, ct)).ToList();
    }

    /// <summary>
    /// Tasks whose completed form file name matches (FTS_WorkFormData column 0).
    /// </summary>
    private async Task<List<TaskSearchListModel>> ResolveFormWithMatchingFilesAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await MatchingRows(dc.Set<FTS_WorkFormData>())
            .Join(dc.Set<WorkFormData>().Where(data => data.TaskId != null), fts => fts.RowId, data => data.Id, (fts, data) => new { fts, TaskId = data.TaskId!.Value })
            .OrderByDescending(it => it.fts.Rank)
            .Take(AppConstants.SqliteInChunkSize)
            .Select(it => new TaskMatch(it.TaskId, it.fts.Rank, DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
            .AsNoTracking()
            .ToListAsync(ct);

        return (await BuildTaskModelsAsync(dc, matches, match => match.TaskId, match => match.Rank, (model, match) =>
        {
            model.FieldSnippets = new[] { match.Snippet }.FilterValid(SearchQuery);
            model.FileName = match.Match;
        }, ct)).ToList();
    }

    /// <summary>
    /// Tasks on an asset whose update description matches (FTS_EntityUpdate column 0).
    /// </summary>
    private async Task<List<TaskSearchListModel>> ResolveAssetsWithMatchingUpdateDescriptionAsync(DbContext dc, CancellationToken ct)
    {
        var matches = await MatchingRows(dc.Set<FTS_EntityUpdate>())
            .Join(dc.Set<Data.Entities.AssetUpdate>().Where(update => update.AssetId.HasValue), fts => fts.RowId, update => update.Id, (fts, update) => new { fts, update.AssetId })
            .Join(dc.Set<ImmsTask>().Where(task => !task.SyncStatus.HasFlag(DataSyncStatus.IsReference)).Where(task => task.AssetId.HasValue), it => it.AssetId!.Value, task => task.AssetId!.Value, (it, task) => new { it.fts, TaskId = task.Id })
            .OrderByDescending(it => it.fts.Rank)
            .Take(AppConstants.SqliteInChunkSize)
            .Select(it => new TaskMatch(it.TaskId, it.fts.Rank, DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize), DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
            .AsNoTracking()
            .ToListAsync(ct);

        return (await BuildTaskModelsAsync(dc, matches, match => match.TaskId, match => match.Rank, (model, match) =>
        {
            model.FieldSnippets = new[] { match.Snippet }.FilterValid(SearchQuery);
            model.UpdateDescription = match.Match;
        }, ct)).ToList();
    }

    /// <summary>
    /// Loads the names of the matched attributes and builds the models as BuildTaskModelsAsync does;
    /// a match whose attribute is not found is dropped.
    /// </summary>
    private async Task<HashSet<TaskSearchListModel>> BuildAttributeTaskModelsAsync(DbContext dc, IReadOnlyCollection<AttributeTaskMatch> matches, Action<TaskSearchListModel, string, AttributeTaskMatch> fill, CancellationToken ct)
    {
        var attributeIds = matches.Select(match => match.AttributeId).Distinct().ToList();
        var attributes = attributeIds.Count == 0
            ? new Dictionary<long, string>()
            : await dc.Set<EavAttribute>()
                .Where(attribute => attributeIds.Contains(attribute.Id))
                .Select(attribute => new { attribute.Id, attribute.Name })
                .AsNoTracking()
                .ToDictionaryAsync(attribute => attribute.Id, attribute => attribute.Name, ct);

        return await BuildTaskModelsAsync(dc, matches.Where(match => attributes.ContainsKey(match.AttributeId)), match => match.TaskId, match => match.Rank,
            (model, match) => fill(model, attributes[match.AttributeId], match), ct);
    }

    /// <summary>
    /// Keeps the best-ranked match of each task, at most 100, loads those non-reference tasks' names
    /// (the form's name when the task has none) and kinds, and builds one model per match whose task
    /// was found.
    /// </summary>
    private async Task<HashSet<TaskSearchListModel>> BuildTaskModelsAsync<TMatch>(DbContext dc, IEnumerable<TMatch> matches, Func<TMatch, long> taskIdOf, Func<TMatch, double?> rankOf, Action<TaskSearchListModel, TMatch> fill, CancellationToken ct)
    {
        var topMatches = TakeTopDistinctBy(matches, rankOf, taskIdOf, 100);
        var ids = topMatches.Select(taskIdOf).ToList();
        if (ids.Count == 0)
            return [];

        var tasks = await dc.Set<ImmsTask>().Where(task => !task.SyncStatus.HasFlag(DataSyncStatus.IsReference))
            .Where(task => ids.Contains(task.Id))
            .Select(task => new
            {
                task.Id,
                Name = task.Name ?? dc.Set<WorkForm>().Where(form => form.Id == task.FormId).Select(form => form.Name).FirstOrDefault(),
                IsDeviceTask = task is DeviceTask
            })
            .AsNoTracking()
            .ToDictionaryAsync(task => task.Id, ct);

        return topMatches
            .Where(match => tasks.ContainsKey(taskIdOf(match)))
            .Select(match =>
            {
                var task = tasks[taskIdOf(match)];
                TaskSearchListModel model = task.IsDeviceTask
                    ? new DeviceTaskSearchListModel(task.Id, task.Name ?? string.Empty)
                    : new PmTaskSearchListModel(task.Id, task.Name ?? string.Empty);
                fill(model, match);
                return model;
            })
            .ToHashSet();
    }

    private sealed record TaskMatch(long TaskId, double? Rank, string? Match, string? Snippet);

    private sealed record FormTaskMatch(long TaskId, double? Rank, string? NameMatch, string? DescriptionMatch, string? NameSnippet, string? DescriptionSnippet);

    private sealed record AssetTaskMatch(long TaskId, double? Rank, string? NameMatch, string? TagMatch, string? SerialNumMatch, string? NameSnippet, string? TagSnippet, string? SerialNumSnippet);

    private sealed record AttributeTaskMatch(long TaskId, long AttributeId, double? Rank, string? Match, string? Snippet);
#endif
}
