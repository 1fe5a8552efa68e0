/*
 * Loads the closed maintenance cases of one device, or of the devices whose parent is that device,
 * and maps them to list models. Execute reads the instance setting first, because LOTO category
 * filtering and the model mapping both depend on it, then runs one query chosen by
 * ClosedCasesType. Issue and case variants query by category type and then drop LOTO-category rows
 * in memory. LOTO variants turn configured LOTO category names into ids and query those ids in
 * chunks.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed class GetDeviceClosedCasesByTypeAction : DeviceAction, IDataAction<List<DeviceCaseListModel>>
{
    private const string TypeName = nameof(GetDeviceClosedCasesByTypeAction);
    private readonly ILogger logger = Logging.GetLogger<GetDeviceClosedCasesByTypeAction>();
    /// <summary>
    /// Category types left out of the case queries; any other non-null type counts as a case, while
    /// the issue queries ask for Problem only.
    /// </summary>
    private readonly HashSet<MaintenanceCategoryType> excludedNonLotoListTypes =
    [
        MaintenanceCategoryType.Problem,
        MaintenanceCategoryType.Pm,
        MaintenanceCategoryType.Task
    ];

    /// <summary>
    /// Chooses the query Execute runs; an unhandled value throws ArgumentOutOfRangeException before
    /// any issue rows are loaded.
    /// </summary>
    public ClosedCasesType ClosedCasesType { get; init; }

    public async Task<List<DeviceCaseListModel>> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        long totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        InstanceSetting instanceSetting = await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);
        // Cases and NonLotoCases share one branch, as do RelatedCases and RelatedNonLotoCases, so
        // each pair returns the same rows with LOTO categories removed.
        List<DeviceIssue> deviceIssues = ClosedCasesType switch
        {
            ClosedCasesType.Issues => ExcludeLotoCategories(await GetDeviceIssueCasesAsync(dc, ct), instanceSetting),
            ClosedCasesType.RelatedIssues => ExcludeLotoCategories(await GetRelatedDeviceIssueCasesAsync(dc, ct), instanceSetting),
            ClosedCasesType.Cases or ClosedCasesType.NonLotoCases => ExcludeLotoCategories(await GetCaseDeviceIssueCasesAsync(dc, ct), instanceSetting),
            ClosedCasesType.RelatedCases or ClosedCasesType.RelatedNonLotoCases => ExcludeLotoCategories(await GetRelatedCaseDeviceIssueCasesAsync(dc, ct), instanceSetting),
            ClosedCasesType.LotoCases => await GetLotoDeviceClosedCasesAsync(dc, instanceSetting, related: false, ct),
            ClosedCasesType.RelatedLotoCases => await GetLotoDeviceClosedCasesAsync(dc, instanceSetting, related: true, ct),
            _ => throw new ArgumentOutOfRangeException(nameof(ClosedCasesType), ClosedCasesType, null),
        };

        // isOpen is false because every query keeps only issues whose state has a logical in the
        // not-open set.
        List<DeviceCaseListModel> result = deviceIssues
            .Select(deviceCase => deviceCase.ToDeviceCaseListModel(instanceSetting, isOpen: false))
            .ToList();

        // Elapsed time runs from the timestamp taken at entry, so it covers the setting lookup,
        // the queries and the mapping.
        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        return result;
    }

    /// <summary>
    /// Limits the device's issues to the Problem category through the GetDeviceIssues extension,
    /// then keeps those in a not-open state.
    /// </summary>
    private Task<List<DeviceIssue>> GetDeviceIssueCasesAsync(DataContext dc, CancellationToken ct)
    {
        return dc.Set<DeviceIssue>()
            .GetDeviceIssues(DeviceId, new HashSet<MaintenanceCategoryType> { MaintenanceCategoryType.Problem }, true)
            .Where(deviceIssue => deviceIssue.Sr.State.Logicals.Any(l => SRState.NotOpenStateLogicalSet.Contains(l.Kind)))
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);
    }

    /// <summary>
    /// Matches issues on child devices, those whose ParentId equals DeviceId, and requires an
    /// enabled issue on a manually created Problem category.
    /// </summary>
    private Task<List<DeviceIssue>> GetRelatedDeviceIssueCasesAsync(DataContext dc, CancellationToken ct)
    {
        return dc.Set<DeviceIssue>()
            .AddRequiredIncludes()
            .Where(deviceIssue => deviceIssue.Device.ParentId == DeviceId
                                  && !deviceIssue.Disabled
                                  && deviceIssue.Sr.Category.CreatedManually
                                  && deviceIssue.Sr.Category.Type == MaintenanceCategoryType.Problem
                                  && deviceIssue.Sr.State.Logicals.Any(l => SRState.NotOpenStateLogicalSet.Contains(l.Kind)))
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);
    }

    /// <summary>
    /// Rows whose category has no type are dropped by the HasValue check before the excluded-type
    /// test.
    /// </summary>
    private Task<List<DeviceIssue>> GetCaseDeviceIssueCasesAsync(DataContext dc, CancellationToken ct)
    {
        return dc.Set<DeviceIssue>()
            .AddRequiredIncludes()
            .Where(deviceIssue => deviceIssue.DeviceId == DeviceId
                                  && !deviceIssue.Disabled
                                  && deviceIssue.Sr.Category.Type.HasValue
                                  && !excludedNonLotoListTypes.Contains(deviceIssue.Sr.Category.Type.Value)
                                  && deviceIssue.Sr.State.Logicals.Any(l => SRState.NotOpenStateLogicalSet.Contains(l.Kind)))
            .ToListAsync(ct);
    }

    /// <summary>
    /// Same filter as the direct case query, applied to child devices through ParentId.
    /// </summary>
    private Task<List<DeviceIssue>> GetRelatedCaseDeviceIssueCasesAsync(DataContext dc, CancellationToken ct)
    {
        return dc.Set<DeviceIssue>()
            .AddRequiredIncludes()
            .Where(deviceIssue => deviceIssue.Device.ParentId == DeviceId
                                  && !deviceIssue.Disabled
                                  && deviceIssue.Sr.Category.Type.HasValue
                                  && !excludedNonLotoListTypes.Contains(deviceIssue.Sr.Category.Type.Value)
                                  && deviceIssue.Sr.State.Logicals.Any(l => SRState.NotOpenStateLogicalSet.Contains(l.Kind)))
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);
    }

    /// <summary>
    /// Returns an empty list at once when no category name matches, so no issue query runs. Each
    /// chunk of ids gets its own query and the results are appended in chunk order. An issue has
    /// one category id, so it can match only one chunk and appending adds no duplicates.
    /// </summary>
    private async Task<List<DeviceIssue>> GetLotoDeviceClosedCasesAsync(DataContext dc, InstanceSetting instanceSetting, bool related, CancellationToken ct)
    {
        HashSet<long> lotoCategoryIds = await GetLotoCategoryIdsAsync(dc, instanceSetting, ct);
        if (lotoCategoryIds.Count == 0)
            return [];

        List<DeviceIssue> deviceIssues = new List<DeviceIssue>();

        foreach (HashSet<long> categoryIdChunk in SqliteParameterChunker.Chunk(lotoCategoryIds))
        {
            // Cancellation is checked between chunks as well as inside each ToListAsync.
            ct.ThrowIfCancellationRequested();

            var query = dc.Set<DeviceIssue>()
                .AddRequiredIncludes()
                .Where(deviceIssue => !deviceIssue.Disabled
                                      && deviceIssue.Sr.CategoryId.HasValue
                                      && categoryIdChunk.Contains(deviceIssue.Sr.CategoryId.Value)
                                      && deviceIssue.Sr.State.Logicals.Any(l => SRState.NotOpenStateLogicalSet.Contains(l.Kind)));

            // related picks child devices by ParentId; otherwise only the device itself matches.
            query = related
                ? query.Where(deviceIssue => deviceIssue.Device.ParentId == DeviceId)
                : query.Where(deviceIssue => deviceIssue.DeviceId == DeviceId);

            deviceIssues.AddRange(await query
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync(ct));
        }

        return deviceIssues;
    }

    /// <summary>
    /// Loads the id and name of every named, non-Configuration category and matches names in
    /// memory, ignoring case; for example a configured name "loto" matches a category named "LOTO".
    /// </summary>
    private static async Task<HashSet<long>> GetLotoCategoryIdsAsync(DataContext dc, InstanceSetting instanceSetting, CancellationToken ct)
    {
        HashSet<string> lotoCategoryNames = LotoCategoryResolver.GetLotoCategoryNames(instanceSetting)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var categories = await dc.Set<SRCategory>()
            .Where(category => category.Type != MaintenanceCategoryType.Configuration
                               && category.Name != null)
            .Select(category => new { category.Id, Name = category.Name! })
            .ToListAsync(ct);

        return categories
            .Where(category => lotoCategoryNames.Contains(category.Name))
            .Select(category => category.Id)
            .ToHashSet();
    }

    /// <summary>
    /// Runs after the rows are loaded, keeping each issue whose category the resolver does not flag
    /// as LOTO; an issue without an Sr passes a null category to the resolver.
    /// </summary>
    private static List<DeviceIssue> ExcludeLotoCategories(IEnumerable<DeviceIssue> deviceIssues, InstanceSetting instanceSetting)
    {
        return deviceIssues
            .Where(deviceIssue => !LotoCategoryResolver.IsLotoCategory(deviceIssue.Sr?.Category, instanceSetting))
            .ToList();
    }
}
