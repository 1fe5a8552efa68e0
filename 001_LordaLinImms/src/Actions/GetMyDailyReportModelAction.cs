/*
 * Builds one user's daily report for a single calendar day. It first looks up the user's numeric
 * id and whether they may create activities, then runs separate queries on the same context, one
 * after another. These count problem issues identified and remediated, non-problem cases created
 * per category, tasks completed, and activities started. Each query limits its timestamp to the
 * range from DailyReportDateTime.Date up to, but not including, the next midnight. Execute needs
 * DailyReportDateTime set, and it returns null instead of a partly filled model when the user
 * cannot be found.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.DataLoader;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed class GetMyDailyReportModelAction : BaseHomeScreenAction, IDataAction<MyDailyReportModel>
{
    /// <summary>
    /// Used as the type name in every log message, so renaming the class changes the log text too.
    /// </summary>
    private const string TypeName = nameof(GetMyDailyReportModelAction);

    /// <summary>
    /// When IsContractLoadingType is true, completed DeviceTask rows are counted; otherwise PMTask
    /// rows are counted.
    /// </summary>
    public DataLoaderType DataLoaderType
    {
        get;
        init;
    }

    public DateTime DailyReportDateTime
    {
        get;
        init;
    }

    private readonly ILogger logger = Logging.GetLogger<GetMyDailyReportModelAction>();

    public async Task<MyDailyReportModel?> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // An unset DateTime would report on the first day of year one, so it fails fast instead.
        if (DailyReportDateTime == default)
        {
            throw new InvalidOperationException("DailyReportDateTime == default");
        }

        // Measures the whole Execute call, including the permission lookup logged separately
        // below.
        var executeStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var permissionResolveStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
        // The inherited UserId is matched against User.SyncId, not the numeric key the count
        // queries use.
        var permissionSnapshot = await this.ResolveDailyReportPermissionSnapshotAsync(dc, ct);
        logger.LogInformation("{TypeName} permission snapshot lookup completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(permissionResolveStartTimestamp));

        // Null here means no User row matched, so none of the count queries run.
        if (permissionSnapshot == null)
        {
            return default;
        }

        // Calculate component data
        var allCompletedTasks = DataLoaderType.IsContractLoadingType()
            ? await GetTasksCompletedCountAsync<DeviceTask>(dc, permissionSnapshot.UserId, ct)
            : await GetTasksCompletedCountAsync<PMTask>(dc, permissionSnapshot.UserId, ct);
        // Chosen by the same test as the count above, so the label always names the table that was
        // counted.
        var taskDisplay = DataLoaderType.IsContractLoadingType() ? AppResources.DeviceTasksCompleted : AppResources.PmTasksCompleted;

        var canCreateActivity = permissionSnapshot.CanCreateActivity;
        int activityNumber;
        string activityHours;

        // Activities are only queried with the create permission; without it the row is flagged
        // hidden and the values are zero and an empty string.
        if (canCreateActivity)
        {
            (activityNumber, activityHours) = await GetNumberOfActivitiesCreatedCountAsync(dc, permissionSnapshot.UserId, ct);
        }
        else
        {
            activityNumber = 0;
            activityHours = string.Empty;
        }

        // The initializer awaits each query in turn, so only one query runs on the context at any
        // time.
        var response = new MyDailyReportModel
        {
            IssuesIdentifiedCount = await GetIssuesIdentifiedCountAsync(dc, permissionSnapshot.UserId, ct),
            IssuesRemediatedCount = await GetIssuesRemediatedCountAsync(dc, permissionSnapshot.UserId, ct),
            CaseCategoryCreatedCountMap = await GetCaseCategoryCreatedCountAsync(dc, permissionSnapshot.UserId, ct),
            TaskDisplayText = taskDisplay,
            TasksCompletedCount = allCompletedTasks,
            ShouldShowActivitiesRow = canCreateActivity,
            NumberOfActivitiesCreatedCount = activityNumber,
            NumberOfHoursForCreatedActivitiesCount = activityHours
        };

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(executeStartTimestamp));

        return response;
    }

    private async Task<DailyReportPermissionSnapshot?> ResolveDailyReportPermissionSnapshotAsync(DataContext dc, CancellationToken ct)
    {
        // Projecting to long? makes FirstOrDefaultAsync yield null when no user matches, which a
        // plain long would turn into 0.
        var userId = await dc.Set<User>()
            .AsNoTracking()
            .Where(it => it.SyncId == UserId)
            .Select(it => (long?)it.Id)
            .FirstOrDefaultAsync(ct);

        if (!userId.HasValue)
        {
            return default;
        }

        // True if any Create permission on Activity for this user is global or scoped to at least
        // one contract.
        var canCreateActivity = await dc.Set<UserPermission>()
            .AsNoTracking()
            .Where(it =>
                it.UserId == userId.Value
                && it.Entity == PermissionTypes.Activity
                && it.Mode == PermissionMode.Create)
            .AnyAsync(it => it.Global || it.Contracts.Any(), ct);

        return new DailyReportPermissionSnapshot(userId.Value, canCreateActivity);
    }

    private Task<int> GetIssuesIdentifiedCountAsync(DataContext dc, long userId, CancellationToken ct)
    {
        // The inner join drops SRs whose CategoryId matches no category. For a report time of
        // 10:30, the window runs from that day's 00:00 to the next day's 00:00.
        return
            dc.Set<SR>()
              .Where(it => it.CreatedById == userId)
              .Join(dc.Set<SRCategory>(), sr => sr.CategoryId, category => category.Id, (sr, category) => new { sr.Created, category.Type })
              .Where(record => record.Type == MaintenanceCategoryType.Problem && record.Created >= DailyReportDateTime.Date && record.Created < DailyReportDateTime.AddDays(1).Date)
              .CountAsync(ct);
    }

    private Task<int> GetIssuesRemediatedCountAsync(DataContext dc, long userId, CancellationToken ct)
    {
        // This is only composed into the SR query below and is not run on its own; Distinct
        // removes repeats when several logical kinds map to one state.
        var closedStateIds = dc.Set<SRLogicalState>()
            .Where(logical => SRState.NotOpenStateLogicalSet.Contains(logical.Kind) && logical.StateId.HasValue)
            .Select(logical => logical.StateId!.Value)
            .Distinct();

        // Counts problem SRs whose last change fell on the report day, made by this user, and that
        // are now in a not-open state. An SR closed that day but later modified by someone else is
        // not counted.
        return
            dc.Set<SR>()
              .Where(it =>
                  it.LastModified >= DailyReportDateTime.Date
                  && it.LastModified < DailyReportDateTime.AddDays(1).Date
                  && it.UpdatedById == userId
                  && it.StateId.HasValue
                  && closedStateIds.Contains(it.StateId.Value))
              .Join(dc.Set<SRCategory>(), sr => sr.CategoryId, category => category.Id, (sr, category) => new { Sr = sr, category.Type })
              .Where(record => record.Type == MaintenanceCategoryType.Problem)
              .CountAsync(ct);
    }

    private async Task<ICollection<MyDailyReportModel.CaseCategoryCreatedCount>> GetCaseCategoryCreatedCountAsync(DataContext dc, long userId, CancellationToken ct)
    {
        // Categories with blank names are left out, so their counts below fall back to the Unknown
        // label.
        var categoryIdToNameDictionary = await dc.Set<SRCategory>()
            .Where(it => !string.IsNullOrWhiteSpace(it.Name) && it.Type != MaintenanceCategoryType.Problem)
            .ToDictionaryAsync(
                it => it.Id,
                it => it.Name,
                ct);

        // Grouping happens in the database, so only categories with at least one matching case
        // appear in the list.
        var maintenanceCaseTypeCategoryCreatedCountList =
              await
                    dc.Set<SR>()
                      .Join(dc.Set<SRCategory>(), sr => sr.CategoryId, category => category.Id, (sr, category) => new { Sr = sr, Category = category })
                      .Where(record =>
                          record.Category.Type != MaintenanceCategoryType.Problem
                          && record.Sr.Created >= DailyReportDateTime.Date
                          && record.Sr.Created < DailyReportDateTime.AddDays(1).Date
                          && record.Sr.CreatedById == userId)
                      .GroupBy(record => record.Category.Id)
                      .Select(record => new { Id = record.Key, Count = record.Count() })
                      .ToListAsync(ct);

        // For example, a group {Id 7, Count 3} whose category has a whitespace name becomes Name
        // Unknown, Count 3.
        return
            maintenanceCaseTypeCategoryCreatedCountList
            .Select(
                record => new MyDailyReportModel.CaseCategoryCreatedCount
                {
                    Id = record.Id,
                    Name = categoryIdToNameDictionary.GetOrDefault(record.Id, AppResources.Unknown),
                    Count = record.Count
                })
            .ToList();
    }

    /// <summary>
    /// The ImmsTask constraint gives both task types the shared Status, Completed and CompletedById
    /// columns used here.
    /// </summary>
    private Task<int> GetTasksCompletedCountAsync<T>(DataContext dc, long userId, CancellationToken ct)
        where T : ImmsTask
    {
        return
            dc.Set<T>()
              .Where(it =>
                  it.Status == Client.TaskStatus.Completed
                  && it.Completed >= DailyReportDateTime.Date
                  && it.Completed < DailyReportDateTime.AddDays(1).Date
                  && it.CompletedById == userId)
              .CountAsync(ct);

    }

    private async Task<(int, string)> GetNumberOfActivitiesCreatedCountAsync(DataContext dc, long userId, CancellationToken ct)
    {
        // Like the other queries, the upper bound is exclusive, so an activity starting exactly
        // at midnight of the next day belongs to the next day's report.
        var result = await dc.Set<Activity>()
            .Where(it =>
                it.StartDate >= DailyReportDateTime.Date
                && it.StartDate < DailyReportDateTime.AddDays(1).Date
                && !it.Disabled
                && it.AssigneeId == userId)
            .GroupBy(it => 1)
            .Select(group => new { Count = group.Count(), Duration = group.Sum(it => it.Duration) })
            .FirstOrDefaultAsync(ct);

        // Duration is read as minutes; a null result is treated as 0 minutes.
        var numberOfHours = TimeSpanExtensions.GetTimeSpanStringFromDuration(TimeSpan.FromMinutes(result?.Duration ?? 0));

        // Both an empty string and the NotSet text come out as an empty string.
        if (string.IsNullOrEmpty(numberOfHours) || numberOfHours == AppResources.NotSet)
        {
            numberOfHours = string.Empty;
        }

        return (result?.Count ?? 0, numberOfHours);
    }

    /// <summary>
    /// Holds the resolved numeric id and permission flag so Execute can stop with a single null
    /// check.
    /// </summary>
    private sealed record DailyReportPermissionSnapshot(long UserId, bool CanCreateActivity);
}
