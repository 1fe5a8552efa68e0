/*
 * Builds the home screen model by running one data action per section against the same
 * DataContext, one after another, and combining their results. The LOTO permits section runs
 * first, and if it fails the error is only logged and that section stays null. Next, a permission
 * snapshot for the session user is read from UserPermission rows, and it decides whether the daily
 * report section is loaded at all. The cases, work tickets, in-progress tasks and work package
 * sections run on every call. Each stage is timed with Stopwatch timestamps and logged.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.DataLoader;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Callers must set all three required properties in an object initializer before calling Execute.
/// </summary>
public sealed class GetHomeScreenModelAction : IDataAction<HomeScreenModel>
{
    #region Constants

    private const string TypeName = nameof(GetHomeScreenModelAction);

    #endregion

    #region Private Fields

    private readonly ILogger logger;

    private readonly IHasUserSession hasUserSession;

    #endregion

    #region Constructors

    public GetHomeScreenModelAction(IHasUserSession hasUserSession)
    {
        this.hasUserSession = hasUserSession;
        this.logger = Logging.GetLogger<GetHomeScreenModelAction>();
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Must differ from default(DateTime); Execute throws otherwise. It is only passed on to the
    /// daily report action.
    /// </summary>
    public required DateTime DailyReportDateTime { get; init; }

    public required long WorkPackageFilterUserId { get; init; }

    /// <summary>
    /// Passed unchanged to the work package action, together with WorkPackageFilterUserId.
    /// </summary>
    public required HashSet<long> SystemIds { get; init; }

    #endregion

    #region Public Methods

    public async Task<HomeScreenModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // The required modifier only forces an assignment, so an explicit default value is
        // rejected here before any query runs.
        if (DailyReportDateTime == default)
        {
            throw new InvalidOperationException("DailyReportDateTime == default");
        }

        var totalStartTimestamp = Stopwatch.GetTimestamp();
        this.logger.LogInformation("Executing {TypeName} ...", TypeName);

        HomeScreenLotoPermitsModel? lotoPermitsModel = null;

        // Only this section is guarded. Any exception here is logged as a warning, including one
        // raised through ct, and the build continues with a null LotoPermitsModel. Failures in the
        // later sections propagate to the caller.
        try
        {
            lotoPermitsModel = await new GetHomeScreenLotoPermitsModelAction
            {
                HasUserSession = this.hasUserSession
            }.Execute(dc, ct);
        }
        catch (Exception ex)
        {
            this.logger.LogWarning(ex, "{TypeName} failed to load LOTO permits model. Continuing with remaining home screen sections.", TypeName);
        }

        var permissionLookupStartTimestamp = Stopwatch.GetTimestamp();
        var permissionSnapshot = await ResolveHomeScreenPermissionSnapshotAsync(dc, ct);
        this.logger.LogInformation(
            "{TypeName} permission snapshot lookup completed. Elapsed: {Elapsed}",
            TypeName,
            StopwatchUtils.GetElapsedTime(permissionLookupStartTimestamp));

        var dataLoaderType = this.hasUserSession.UserSession.DataLoaderType;
        var dailyReportVisibilityCheckStartTimestamp = Stopwatch.GetTimestamp();
        var shouldShowMyDailyReport = ShouldShowMyDailyReport(permissionSnapshot, dataLoaderType);
        this.logger.LogInformation(
            "{TypeName} daily report visibility decision completed. ShouldShow={ShouldShow}, Elapsed: {Elapsed}",
            TypeName,
            shouldShowMyDailyReport,
            StopwatchUtils.GetElapsedTime(dailyReportVisibilityCheckStartTimestamp));

        // When the section is hidden, no daily report query runs and MyDailyReportModel is null.
        var myDailyReportModel = shouldShowMyDailyReport
            ? await new GetMyDailyReportModelAction
            {
                UserId = this.hasUserSession.UserSession.UserId,
                DataLoaderType = dataLoaderType,
                DailyReportDateTime = this.DailyReportDateTime
            }.Execute(dc, ct)
            : null;

        // The sections are awaited one at a time because they share one DataContext, and an EF
        // Core context does not support concurrent operations.
        var myCasesModel = await new GetMyCasesModelAction
        {
            UserId = this.hasUserSession.UserSession.UserId
        }.Execute(dc, ct);

        var myWorkTicketsModel = await new GetMyWorkTicketsModelAction
        {
            UserId = this.hasUserSession.UserSession.UserId
        }.Execute(dc, ct);

        var inProgressTasksMap = await new GetMyInProgressTasksModelAction
        {
            UserId = this.hasUserSession.UserSession.UserId
        }.Execute(dc, ct);

        var workPackageModel = await new GetHomeScreenWorkPackageModelAction
        {
            HasUserSession = this.hasUserSession,
            WorkPackageFilterUserId = this.WorkPackageFilterUserId,
            SystemIds = this.SystemIds
        }.Execute(dc, ct);

        this.logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));

        return new HomeScreenModel
        {
            MyDailyReportModel = myDailyReportModel,
            MyCasesModel = myCasesModel,
            MyWorkTicketsModel = myWorkTicketsModel,
            InProgressDeviceTaskModel = inProgressTasksMap,
            LotoPermitsModel = lotoPermitsModel,
            WorkPackageModel = workPackageModel
        };
    }

    #endregion

    #region Private Methods

    private async Task<HomeScreenPermissionSnapshot> ResolveHomeScreenPermissionSnapshotAsync(DataContext dc, CancellationToken ct)
    {
        // The session UserId is matched against User.SyncId, and the local Id found there is what
        // UserPermission.UserId holds. Projecting to long? makes a missing user come back as null
        // rather than 0.
        var userId = await dc.Set<User>()
            .AsNoTracking()
            .Where(it => it.SyncId == this.hasUserSession.UserSession.UserId)
            .Select(it => (long?)it.Id)
            .FirstOrDefaultAsync(ct);

        if (!userId.HasValue)
        {
            // With no matching user, the snapshot is marked missing, and ShouldShowMyDailyReport
            // then shows the daily report.
            return HomeScreenPermissionSnapshot.Missing;
        }

        // Read access to either production entity counts only when it is global; contract-scoped
        // rows are ignored here.
        var hasProductionPermission = await HasPermissionAsync(
            dc,
            userId.Value,
            PermissionMode.Read,
            ct,
            new HashSet<string>
            {
                PermissionTypes.MobileClientProductionAllWork,
                PermissionTypes.MobileClientProductionAssignedWork
            },
            requireGlobalPermission: true);

        var hasGlobalSafetyPermission = await HasGlobalPermissionAsync(
            dc,
            userId.Value,
            PermissionMode.Read,
            ct,
            PermissionTypes.MobileClientSafetyAllWork,
            PermissionTypes.MobileClientSafetyAssignedWork);

        // Update on either task entity counts whether it is global or limited to contracts.
        var hasDailyReportActionPermission = await HasPermissionAsync(
            dc,
            userId.Value,
            PermissionMode.Update,
            ct,
            PermissionTypes.PmTask,
            PermissionTypes.SeTask);

        // Create on Activity is queried only when the task check fails, so it is a fallback that
        // saves a query in the common case.
        if (!hasDailyReportActionPermission)
        {
            hasDailyReportActionPermission = await HasPermissionAsync(
                dc,
                userId.Value,
                PermissionMode.Create,
                ct,
                PermissionTypes.Activity);
        }

        return new HomeScreenPermissionSnapshot
        {
            HasProductionPermission = hasProductionPermission,
            HasGlobalSafetyPermission = hasGlobalSafetyPermission,
            HasDailyReportActionPermission = hasDailyReportActionPermission
        };
    }

    private static bool ShouldShowMyDailyReport(
        HomeScreenPermissionSnapshot permissionSnapshot,
        DataLoaderType dataLoaderType)
    {
        if (permissionSnapshot.IsMissing)
        {
            return true;
        }

        // The daily report is hidden only when the loader type is a contract loading type or the
        // user has production permission, the user holds global safety read access, and the user
        // has no daily report action permission. For example, production=true, globalSafety=true
        // and action=false give false, while action=true gives true.
        if (dataLoaderType.IsContractLoadingType() || permissionSnapshot.HasProductionPermission)
        {
            return !permissionSnapshot.HasGlobalSafetyPermission || permissionSnapshot.HasDailyReportActionPermission;
        }

        return true;
    }

    private static Task<bool> HasGlobalPermissionAsync(
        DataContext dc,
        long userId,
        PermissionMode mode,
        CancellationToken ct,
        params string[] entities)
    {
        // Builds an entity set from the names and requires the Global flag on the matching row.
        return HasPermissionAsync(dc, userId, mode, ct, CreateEntitySet(entities), requireGlobalPermission: true);
    }

    private static Task<bool> HasPermissionAsync(
        DataContext dc,
        long userId,
        PermissionMode mode,
        CancellationToken ct,
        params string[] entities)
    {
        // Accepts either a global row or a row that has at least one contract.
        return HasPermissionAsync(dc, userId, mode, ct, CreateEntitySet(entities), requireGlobalPermission: false);
    }

    private static Task<bool> HasPermissionAsync(
        DataContext dc,
        long userId,
        PermissionMode mode,
        CancellationToken ct,
        HashSet<string> entitySet,
        bool requireGlobalPermission)
    {
        // Returns true if any row for this user, mode and entity exists. When
        // requireGlobalPermission is true, only Global rows count. Otherwise a non-global row
        // counts only when its Contracts collection is non-empty.
        return dc.Set<UserPermission>()
            .AsNoTracking()
            .Where(it => it.UserId == userId && it.Mode == mode && entitySet.Contains(it.Entity))
            .AnyAsync(it => requireGlobalPermission ? it.Global : it.Global || it.Contracts.Any(), ct);
    }

    private static HashSet<string> CreateEntitySet(params string[] entities)
    {
        // Duplicate names collapse, and matching is case-sensitive ordinal for any in-memory use
        // of the set.
        return entities.ToHashSet(StringComparer.Ordinal);
    }

    /// <summary>
    /// Missing is a shared instance whose permission flags are all false; ShouldShowMyDailyReport
    /// checks IsMissing before it reads any flag.
    /// </summary>
    private sealed class HomeScreenPermissionSnapshot
    {
        public static HomeScreenPermissionSnapshot Missing { get; } = new() { IsMissing = true };

        public bool IsMissing { get; init; }

        public bool HasProductionPermission { get; init; }

        public bool HasGlobalSafetyPermission { get; init; }

        public bool HasDailyReportActionPermission { get; init; }
    }

    #endregion
}
