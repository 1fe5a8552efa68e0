/*
 * Supplies the shared query and evaluation helpers for work package actions, where a work package
 * is an SR that tasks point at through SrId. The database helpers build EF Core queries over
 * devices, device tasks and drawing assemblies, and they treat a device subtree as every device
 * whose materialized path starts with a given path, matched with LIKE. Some helpers return
 * composable IQueryables so callers can nest them in larger queries. Progress helpers total task
 * counts and unit estimates, and the in-memory filters then classify prefetched
 * WorkPackageEvaluationData rows by due date, progress and closeout thresholds. The instance holds
 * only two pieces of state: a lazily created logger and a cache of P6 custom fields.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Extensions;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Base class for work package evaluation actions.
/// </summary>
public abstract class WorkPackageAction : BaseAction
{
   /// <summary>Tasks in the terminal states (Completed / Approved / UnableToPerform) are excluded from the "active tasks" filter.</summary>
   public static Expression<Func<T, bool>> IsActiveTask<T>() where T : ImmsTask =>
      it => it.Status != TaskStatus.Completed
         && it.Status != TaskStatus.Approved
         && it.Status != TaskStatus.UnableToPerform;

   /// <summary>
   /// The task states that count as open for the hierarchy filter.
   /// </summary>
   private static readonly TaskStatus[] HierarchyOpenTaskStatuses = [TaskStatus.Open, TaskStatus.InProgress, TaskStatus.Paused, TaskStatus.PendingApproval];

   /// <summary>
   /// Backing field for Logger; it stays null until Logger is first read.
   /// </summary>
   private ILogger logger;

   /// <summary>
   /// Creates the logger on first access for the runtime type, so subclasses log under their own
   /// type. LazyInitializer publishes a single value even if two threads race to create it.
   /// </summary>
   protected ILogger Logger =>
      LazyInitializer.EnsureInitialized(ref logger, () => Diagnostics.Logging.GetLogger(GetType()));

   /// <summary>
   /// A work package's drawing with its total device-task count and open-task count,
   /// relevance score, and whether it was recently viewed.
   /// </summary>
   protected sealed class TopDrawingResult
   {
      public long DrawingId { get; init; }
      public string DrawingName { get; init; }
      /// <summary>
      /// Copied from DrawingWithRelevanceScore, so it holds the drawing's count of enabled devices.
      /// </summary>
      public double RelevanceScore { get; init; }
      public int OpenTasksCount { get; init; }
      public int TotalTasksCount { get; init; }
      public bool IsRecentlyViewed { get; init; }
   }

   /// <summary>
   /// A work package's drawing with its relevance score, task counts, and whether it was recently viewed.
   /// </summary>
   protected sealed class DrawingWithRelevanceScore
   {
      public long WorkPackageId { get; init; }
      public long DrawingId { get; init; }
      public string DrawingName { get; init; }
      public int OpenTasksCount { get; init; }
      public int TotalTasksCount { get; init; }
      /// <summary>
      /// Set from the drawing's distinct enabled device count rather than a weighted score, and
      /// sorted ascending as the secondary key.
      /// </summary>
      public double RelevanceScore { get; init; }
      /// <summary>
      /// True only when the drawing id is a key of the recently viewed map passed to the scoring
      /// method; a null map yields false.
      /// </summary>
      public bool IsRecentlyViewed { get; init; }
   }

   // ============================================================================
   // Shared helpers
   // ============================================================================

   protected static bool IsCompletedStatus(TaskStatus? status) => status.IsCompleted();
   protected static bool IsInProgressStatus(TaskStatus? status) => status.IsInProgress();

   /// <summary>
   /// Returns <c>true</c> when the work package has no scheduled work yet (no due date).
   /// </summary>
   protected static bool IsUnscheduled(DateTime? dueDate) => !dueDate.HasValue;

   /// <summary>
   /// Shows when the units percentage leads the tasks percentage by at least the threshold. Units
   /// 60 against tasks 50 gives 10, which qualifies; 59.9 against 50 does not.
   /// </summary>
   protected static bool ShouldShowDocLagPill(double unitsPercentage,
                                              double tasksPercentage) =>
      unitsPercentage - tasksPercentage >= ProgressDifferenceThresholdForPills;

   /// <summary>
   /// Mirror of the doc-lag test: shows when the tasks percentage leads the units percentage by at
   /// least the threshold.
   /// </summary>
   protected static bool ShouldShowVerifyPill(double tasksPercentage, double unitsPercentage) =>
      tasksPercentage - unitsPercentage >= ProgressDifferenceThresholdForPills;

   /// <summary>
   /// Threshold in percentage points, shared by both pills. A difference cannot reach 10 in both
   /// directions at once, so the two pills never show together.
   /// </summary>
   private const int ProgressDifferenceThresholdForPills = 10;

   /// <summary>
   /// Reads the completed and total counts. Zero completed gives NotStarted, even when the total is
   /// also zero. 3 of 10 gives InProgress. The last arm yields Completed only when the two counts
   /// are equal, for example 10 of 10; any other remaining case is reported as NotStarted.
   /// </summary>
   protected static WorkPackageTaskProgressStatus ResolveWorkPackageStatus(TaskProgressRecord taskProgressRecord) =>
      taskProgressRecord.CompletedTasksCount switch
      {
         0                                                                                      => WorkPackageTaskProgressStatus.NotStarted,
         > 0 when taskProgressRecord.CompletedTasksCount < taskProgressRecord.TotalTaskCount => WorkPackageTaskProgressStatus.InProgress,
         _ => taskProgressRecord.CompletedTasksCount == taskProgressRecord.TotalTaskCount
            ? WorkPackageTaskProgressStatus.Completed
            : WorkPackageTaskProgressStatus.NotStarted,
      };

   /// <summary>
   /// Length in days of the due-soon window. FilterDueSoon receives the end of the window as a
   /// ready-made date and does not read this constant.
   /// </summary>
   protected const int DueSoonDays = 14;

   /// <summary>
   /// Units percentage on a 0–100 scale at which a started package counts as a closeout.
   /// </summary>
   protected const double CloseoutUnitsThreshold = 85.0;
   /// <summary>
   /// Largest number of open tasks that still counts as a closeout, provided units are below 100%.
   /// </summary>
   protected const int CloseoutOpenTasksThreshold = 5;

   /// <summary>
   /// Requires at least one completed task. After that, either units at or above 85% qualify, or 5
   /// or fewer open tasks with units below 100%. Unlike FilterCloseouts, the units branch has no
   /// upper bound here, so a package at 100% units still qualifies.
   /// </summary>
   protected static bool IsCloseout(TaskProgressRecord tasksProgress,
                                    UnitsProgressRecord unitsProgress)
   {
      // Open tasks are derived as total minus completed. For example, 40 tasks with 37 done leaves
      // 3 open, so units at 60% still qualify through the open-task branch.
      var open = tasksProgress.TotalTaskCount - tasksProgress.CompletedTasksCount;
      var unitsPct = unitsProgress.CompletedPercentage;
      return tasksProgress.CompletedTasksCount > 0 &&
             (unitsPct >= CloseoutUnitsThreshold ||
              (open <= CloseoutOpenTasksThreshold && unitsPct < 100.0));
   }

   /// <summary>
   /// Resolves the materialized paths of the selected systems and keeps only the topmost ones,
   /// i.e. paths that are not nested under another selected path. Missing, disabled, or pathless
   /// selected systems are ignored.
   /// </summary>
   protected static IQueryable<string> BuildSelectedSystemRootPathsQuery(DataContext dc, ISet<long> systemIds)
   {
      ArgumentNullException.ThrowIfNull(dc);
      ArgumentNullException.ThrowIfNull(systemIds);

      // Paths of the selected devices that are enabled and have a path. Distinct collapses devices
      // that share the same path. The query is not executed here.
      var selectedPathQuery = dc.Set<Device>()
                                .Where(device => !device.Disabled &&
                                                 device.MaterializedPath != null &&
                                                 device.MaterializedPath.Path != null &&
                                                 systemIds.Contains(device.Id))
                                .Select(device => device.MaterializedPath.Path)
                                .Distinct();

      // Self-referencing subquery: a path is kept only when no other selected path is a prefix of
      // it. Selected paths "/1/", "/1/5/" and "/2/" reduce to "/1/" and "/2/", because "/1/5/"
      // matches "/1/%". The whole query runs in the database when it is enumerated.
      return selectedPathQuery.Where(path => !selectedPathQuery.Any(otherPath => otherPath != path &&
                                                                               EF.Functions.Like(
                                                                                  path,
                                                                                  otherPath + "%")));
   }

   /// <summary>
   /// Ids of the work packages that have a device task in one of the open states on a device at or
   /// under one of <paramref name="rootPaths"/>. The query stays composable, so callers can use it
   /// inside a Contains.
   /// </summary>
   protected static IQueryable<long> BuildHierarchyOpenTaskWorkPackageIdQuery(DataContext dc, IReadOnlyCollection<string> rootPaths)
   {
      ArgumentNullException.ThrowIfNull(dc);
      ArgumentNullException.ThrowIfNull(rootPaths);

      // Returns the distinct SrIds of device tasks whose status is Open, InProgress, Paused or
      // PendingApproval and whose device path starts with any root path. An empty rootPaths makes
      // the Any false for every task, so the query yields no ids.
      return dc.Set<DeviceTask>()
               .Where(task => task.SrId != null &&
                              task.Status.HasValue && HierarchyOpenTaskStatuses.Contains(task.Status.Value) &&
                              task.Device.MaterializedPath != null &&
                              task.Device.MaterializedPath.Path != null &&
                              rootPaths.Any(rootPath => EF.Functions.Like(task.Device.MaterializedPath.Path,
                                                                          rootPath + "%")))
               .Select(task => task.SrId!.Value)
               .Distinct();
   }

   /// <summary>
   /// Returns selected system IDs that identify actual devices. If that validation yields no devices but
   /// the screen has a resolved container system, use that container as a safe fallback. When valid
   /// selected systems exist under the container, return them; descendant expansion is the caller's
   /// responsibility before applying path-range filters.
   /// </summary>
   protected internal static async Task<HashSet<long>> ResolveScopedSystemIdsAsync(
      DataContext dc,
      ISet<long>  selectedSystemIds,
      long?       containerSystemId,
      CancellationToken ct,
      bool        fallbackToContainerWhenSelectionInvalid = true)
   {
      ArgumentNullException.ThrowIfNull(dc);
      ArgumentNullException.ThrowIfNull(selectedSystemIds);

      // An empty selection returns an empty set even when a container is given; the container
      // fallback applies only to a non-empty selection.
      if (selectedSystemIds.Count == 0)
      {
         return [];
      }

      // Keeps only the selected ids that are enabled devices with a materialized path.
      var validSelectedSystemIds = await dc.Set<Device>()
                                           .Where(device => !device.Disabled &&
                                                            device.MaterializedPath != null &&
                                                            device.MaterializedPath.Path != null &&
                                                            selectedSystemIds.Contains(device.Id))
                                           .Select(device => device.Id)
                                           .ToHashSetAsync(ct);

      // Matches null, zero or negative container ids. Then there is no container scoping, and the
      // validated set is returned even when it is empty, with no fallback.
      if (containerSystemId is not > 0)
      {
         return validSelectedSystemIds;
      }

      // Looks up the container's own path. The container must itself be enabled and have a path.
      var containerPath = await dc.Set<Device>()
                                  .Where(device => device.Id == containerSystemId.Value &&
                                                   !device.Disabled &&
                                                   device.MaterializedPath != null &&
                                                   device.MaterializedPath.Path != null)
                                  .Select(device => device.MaterializedPath.Path)
                                  .FirstOrDefaultAsync(ct);

      // A missing, disabled or blank-path container returns an empty set, whatever the selection
      // or the fallback flag.
      if (string.IsNullOrWhiteSpace(containerPath))
      {
         return [];
      }

      // None of the selected ids is a valid device, so the result is the container alone when
      // fallback is on, and empty otherwise.
      if (validSelectedSystemIds.Count == 0)
      {
         return fallbackToContainerWhenSelectionInvalid ? [containerSystemId.Value] : [];
      }

      // Keeps the valid selected devices whose path starts with the container path. The container
      // itself is kept when it was selected.
      var validSubtreeSystemIds = await dc.Set<Device>()
                                          .Where(device => !device.Disabled &&
                                                           device.MaterializedPath != null &&
                                                           device.MaterializedPath.Path != null &&
                                                           validSelectedSystemIds.Contains(device.Id) &&
                                                           EF.Functions.Like(device.MaterializedPath.Path,
                                                                             containerPath + "%"))
                                          .Select(device => device.Id)
                                          .ToHashSetAsync(ct);

      // Example: selection {7, 9} under container 3 with path "/3/", where only device 7 lies
      // under "/3/", gives {7}. If neither lay under it, the result would be {3} with fallback on
      // and {} with fallback off.
      return validSubtreeSystemIds.Count > 0 || !fallbackToContainerWhenSelectionInvalid
         ? validSubtreeSystemIds
         : [containerSystemId.Value];
   }

   protected static string GetStartSweepText(int openTasksCount, int drawingCount)
   {
      // The open task count fills placeholder 0 and the drawing count fills placeholder 1 of the
      // resource string.
      return string.Format(AppResources.WorkPackageStartSweepText, openTasksCount, drawingCount);
   }

   /// <summary>
   /// Returns cached P6 custom fields or null for a single work package.
   /// The result is cached on this instance.
   /// </summary>
   private Dictionary<long, P6CustomFieldModel> p6CustomFieldsCache;

   /// <summary>
   /// Checks the cache first, keyed by work package id, and keeps entries for the life of this
   /// action instance. If a fetch returns no entry for the requested id, nothing is stored for it,
   /// so the next call fetches again.
   /// </summary>
   protected async Task<P6CustomFieldModel> GetP6CustomFieldsForWorkPackage(DataContext dc,
                                                                            long        workPackageId,
                                                                            CancellationToken ct)
   {
      // Each work package ID not yet in the cache is fetched and its fields are added to the cache.
      if (p6CustomFieldsCache?.ContainsKey(workPackageId) != true)
      {
         // Fetches for this single id only. Every pair returned is then merged into the cache.
         var fetched = await new GetWorkPackageP6CustomFieldsAction([workPackageId]).Execute(dc, ct);
         // The dictionary is created on the first miss, so a call that finds its id cached never
         // reaches this.
         p6CustomFieldsCache ??= new Dictionary<long, P6CustomFieldModel>();
         foreach (var pair in fetched)
         {
            p6CustomFieldsCache[pair.Key] = pair.Value;
         }
      }
      // Returns the default value when the fetch held nothing for this id.
      return p6CustomFieldsCache.GetValueOrDefault(workPackageId);
   }

   // ============================================================================
   // SQL-Optimized Data Fetching Methods
   // ============================================================================

   /// <summary>
   /// Counts, per work package, the distinct devices with active tasks that have open problem issues.
   /// </summary>
   protected static async Task<Dictionary<long, int>> GetDevicesWithOpenIssuesCountAsync(
      DataContext dc, HashSet<long> workPackageIds, CancellationToken ct)
   {
      // Loads one (work package, device) row per active task that has a device. A device with
      // several active tasks therefore appears several times, and DistinctBy later removes the
      // repeats.
      var workPackageDevices = await dc.Set<ImmsTask>()
                                       .Where(task => task.SrId.HasValue &&
                                                      workPackageIds.Contains(task.SrId.Value))
                                       .Where(IsActiveTask<ImmsTask>())
                                       .Where(task => task.DeviceId.HasValue)
                                       .Select(task => new
                                                       {
                                                          WorkPackageId = task.SrId!.Value,
                                                          DeviceId = task.DeviceId!.Value,
                                                       })
                                       .ToListAsync(ct);

      // No active device tasks means no issue query. Packages with no qualifying device are absent
      // from the result rather than mapped to zero.
      if (workPackageDevices.Count == 0)
      {
         return new Dictionary<long, int>();
      }

      // Distinct device ids feed the IN clause of the issue query.
      var deviceIds = workPackageDevices.Select(wpd => wpd.DeviceId).ToHashSet();

      // Get all device issues for these devices in one query
      var devicesWithOpenIssuesSet = await dc.Set<DeviceIssue>()
                                            .Where(deviceIssue =>
                                                      deviceIds.Contains(deviceIssue.DeviceId) &&
                                                      !deviceIssue.Sr.State.Logicals.Any(l =>
                                                         SRState.NotOpenStateLogicalSet.Contains(l.Kind)
                                                      )
                                            )
                                            .Where(deviceIssue =>
                                                      deviceIssue.Sr.Category.Type ==
                                                      MaintenanceCategoryType.Problem
                                            )
                                            .Select(deviceIssue => deviceIssue.DeviceId)
                                            .ToHashSetAsync(ct);

      // Keeps rows whose device has an open problem issue, then counts distinct devices per
      // package. Example: package 5 has tasks A and B on device 10 and task C on device 11, and
      // only device 10 has an open problem issue, so the result is {5: 1}.
      return workPackageDevices.Where(wpd => devicesWithOpenIssuesSet.Contains(wpd.DeviceId))
                               .GroupBy(wpd => wpd.WorkPackageId)
                               .ToDictionary(group => group.Key,
                                             group => group.DistinctBy(g => g.DeviceId).Count());
   }

   /// <summary>
   /// Builds sweep targets for the devices on a drawing that have active tasks in the work package.
   /// </summary>
   protected static async Task<List<WorkPackageSweepTarget>> GetDevicesWithOpenTasksAsync(
      DataContext dc, long workPackageId, long drawingId, CancellationToken ct)
   {
      ArgumentNullException.ThrowIfNull(dc);
      // Zero ids are rejected before any query runs.
      if (workPackageId == 0)
      {
         throw new InvalidOperationException("workPackageId must be a valid ID (greater than zero)");
      }
      if (drawingId == 0)
      {
         throw new InvalidOperationException("drawingId must be a valid ID (greater than zero)");
      }

      // Enabled devices with a path that are placed on the drawing. Distinct collapses a device
      // placed more than once, and the name falls back to Name when DisplayName is null.
      var drawingDevices = await dc.Set<DrawingAssembly>()
                                   .Include(it => it.Device)
                                   .Where(it => it.DrawingId == drawingId &&
                                               it.Device != null &&
                                               !it.Device.Disabled &&
                                               it.Device.MaterializedPath != null)
                                   .Select(it => new
                                                 {
                                                    DeviceId = it.Device.Id,
                                                    DeviceSyncId = it.Device.SyncId,
                                                    DeviceName = it.Device.DisplayName ?? it.Device.Name,
                                                 })
                                   .Distinct()
                                   .ToListAsync(ct);

      // An empty drawing returns no targets without querying tasks.
      if (drawingDevices.Count == 0)
      {
         return [];
      }

      var deviceIds = drawingDevices.Select(it => it.DeviceId).ToHashSet();

      // Active tasks of this work package on the drawing's devices, projected with only the fields
      // the ranking needs.
      var tasks = await dc.Set<DeviceTask>()
                          .Where(it => it.SrId == workPackageId &&
                                      it.DeviceId != null &&
                                      deviceIds.Contains(it.DeviceId.Value))
                          .Where(IsActiveTask<DeviceTask>())
                          .Select(it => new
                                        {
                                           it.Id,
                                           DeviceId = it.DeviceId!.Value,
                                           it.Status,
                                           it.DueDate,
                                           it.LastModified,
                                           it.Updated,
                                           it.Created,
                                        })
                          .ToListAsync(ct);

      // Groups tasks in memory so each device's tasks can be found with one dictionary lookup.
      var tasksByDevice = tasks
                         .GroupBy(it => it.DeviceId)
                         .ToDictionary(group => group.Key,
                                       group => group.ToList());

      var targets = new List<WorkPackageSweepTarget>(drawingDevices.Count);
      foreach (var device in drawingDevices)
      {
         // Devices without an active task in this package get no target, so every target has at
         // least one task.
         if (!tasksByDevice.TryGetValue(device.DeviceId, out var deviceTasks) || deviceTasks.Count == 0)
         {
            continue;
         }

         // In-progress tasks sort first, since true sorts before false when descending. Next comes
         // the earliest due date, with undated tasks last, then the most recent activity
         // (LastModified, then Updated, then Created), and finally the lowest id as a tie-break.
         // Example: an Open task due in 3 days loses to an InProgress task with no due date.
         var primaryTask = deviceTasks.OrderByDescending(t => IsInProgressStatus(t.Status))
                                      .ThenBy(t => t.DueDate ?? DateTime.MaxValue)
                                      .ThenByDescending(t => t.LastModified ?? t.Updated ?? t.Created ?? DateTime.MinValue)
                                      .ThenBy(t => t.Id)
                                      .First();

         // OpenTaskCount covers every active task on the device, including paused and pending
         // ones. LatestActivityDate uses the same fallback chain and is DateTime.MinValue only
         // when all three dates are null.
         targets.Add(new WorkPackageSweepTarget
         {
            DeviceId = device.DeviceId,
            DeviceSyncId = device.DeviceSyncId,
            DeviceName = device.DeviceName,
            PrimaryTaskId = primaryTask.Id,
            OpenTaskCount = deviceTasks.Count,
            InProgressTaskCount = deviceTasks.Count(task => IsInProgressStatus(task.Status)),
            LatestActivityDate = deviceTasks.Max(task => task.LastModified ?? task.Updated ?? task.Created ?? DateTime.MinValue),
         });
      }

      return targets;
   }

   /// <summary>
   /// Fetches SR DueDates for a batch of work package IDs, chunking the IDs to stay under
   /// SQLite's variable cap.
   /// </summary>
   protected static async Task<Dictionary<long, DateTime?>> GetSrDueDatesAsync(
      DataContext dc, List<long> workPackageIds, CancellationToken ct)
   {
      // Ids that have no SR row end up absent from the map, which is not the same as being present
      // with a null due date.
      var map = new Dictionary<long, DateTime?>(workPackageIds.Count);

      // One query per chunk keeps each IN clause's parameter count at the chunk size. An empty
      // list runs no queries and returns an empty map.
      foreach (var chunk in workPackageIds.Chunk(AppConstants.SqliteInChunkSize))
      {
         var rows = await dc.Set<SR>()
                            .Where(sr => chunk.Contains(sr.Id))
                            .Select(sr => new { sr.Id, sr.DueDate })
                            .ToListAsync(ct);

         // Assigning by index means duplicate ids in the input overwrite each other rather than
         // throwing.
         foreach (var row in rows)
            map[row.Id] = row.DueDate;
      }

      return map;
   }

   /// <summary>
   /// Server-side variant: fetches SR DueDates for work packages identified by a queryable.
   /// Avoids materializing IDs into a list and building large IN clauses.
   /// </summary>
   protected static async Task<Dictionary<long, DateTime?>> GetSrDueDatesAsync(
      DataContext dc, IQueryable<long> workPackageIdQuery, CancellationToken ct)
   {
      // Embeds the id query as a subquery, so the database resolves the ids in a single round
      // trip.
      var srDueDatesResults = await dc.Set<SR>()
                                      .Where(sr => workPackageIdQuery.Contains(sr.Id))
                                      .Select(sr => new { sr.Id, sr.DueDate })
                                      .ToListAsync(ct);

      // Sized from the rows returned, so ids with no SR are absent, as in the list overload.
      var map = new Dictionary<long, DateTime?>(srDueDatesResults.Count);
      foreach (var row in srDueDatesResults)
         map[row.Id] = row.DueDate;

      return map;
   }

   /// <summary>
   /// Fetches the current task progress and units progress calculated from all device
   /// tasks attached to a work package SR.
   /// </summary>
   protected static async Task<(TaskProgressRecord tasksProgress, UnitsProgressRecord unitsProgress)> GetWorkPackageProgressAsync(
      DataContext dc, long workPackageId, CancellationToken ct)
   {
      // Grouping by a constant puts every task of the package into one group, giving a single
      // aggregate row. A package with no tasks produces no group, so the projection is null.
      // Completed covers Completed, UnableToPerform and Approved, which is the terminal set
      // IsActiveTask excludes. A null UnitsEstimate counts as 0. Example: units 4 (Completed), 6
      // (Open) and null (Approved) give 3 tasks, 2 completed, 10 total units and 4 completed
      // units.
      var projection = await dc.Set<DeviceTask>()
                               .Where(task => task.SrId == workPackageId)
                               .GroupBy(_ => 1)
                               .Select(group => new
                                                {
                                                   TotalTasks = group.Count(),
                                                   CompletedTasks = group.Count(task =>
                                                      task.Status == TaskStatus.Completed ||
                                                      task.Status == TaskStatus.UnableToPerform ||
                                                      task.Status == TaskStatus.Approved),
                                                   TotalUnits = group.Sum(task => task.UnitsEstimate ?? 0.0),
                                                   CompletedUnits = group.Sum(task =>
                                                                                 task.Status == TaskStatus.Completed ||
                                                                                 task.Status == TaskStatus.UnableToPerform ||
                                                                                 task.Status == TaskStatus.Approved
                                                                                    ? task.UnitsEstimate ?? 0.0
                                                                                    : 0.0),
                                                })
                               .FirstOrDefaultAsync(ct);

      // The no-task case returns default-constructed records; their counts and percentages come
      // from those types' defaults.
      return projection == null
         ? ( new TaskProgressRecord(), new UnitsProgressRecord() )
         : ( new TaskProgressRecord
             {
                TotalTaskCount = projection.TotalTasks,
                CompletedTasksCount = projection.CompletedTasks,
             }, new UnitsProgressRecord
                {
                   TotalUnits = projection.TotalUnits,
                   CompletedUnits = projection.CompletedUnits,
                });
   }

   // ============================================================================
   // Relevance scoring
   // ============================================================================

   /// <summary>
   /// Calculates relevance scores for all drawings in a work package and returns them sorted
   /// by open task count (highest first), then by relevance score.
   /// </summary>
   protected async Task<List<DrawingWithRelevanceScore>> GetDrawingsWithRelevanceScoresAsync(
      DataContext dc,
      long workPackageId,
      long? currentUserId,
      Dictionary<long, DateTime> recentlyViewedDrawingsMap,
      IDrawingManager drawingManager,
      CancellationToken ct)
   {
      ArgumentNullException.ThrowIfNull(dc);
      // The timestamp lets both log messages report the elapsed time of the whole scoring pass.
      var startTimestamp = Stopwatch.GetTimestamp();

      var relevantDrawingRecords = await GetWorkPackageRelevantDrawingsRecordsAsync(dc, workPackageId, ct);

      // Only drawings with at least one open task come back from the records query, so this also
      // covers packages whose tasks are all closed.
      if (relevantDrawingRecords.Count == 0)
      {
         Logger.LogInformation("GetDrawingsWithRelevanceScoresAsync: No drawings found for work package {WorkPackageId}. Elapsed: {Elapsed}",
            workPackageId, StopwatchUtils.GetElapsedTime(startTimestamp));
         return [];
      }

      var drawingsWithScores = new List<DrawingWithRelevanceScore>(relevantDrawingRecords.Count);
      foreach (var drawing in relevantDrawingRecords)
      {
         // Copies each record one to one, and the device count becomes the relevance score.
         drawingsWithScores.Add(new DrawingWithRelevanceScore
                                {
                                   WorkPackageId = drawing.SrId,
                                   DrawingId = drawing.DrawingId,
                                   DrawingName = drawing.DrawingName,
                                   OpenTasksCount = drawing.OpenTasksCount,
                                   TotalTasksCount = drawing.TotalTasksCount,
                                   RelevanceScore = drawing.DeviceCount,
                                   IsRecentlyViewed = recentlyViewedDrawingsMap?.ContainsKey(drawing.DrawingId) ?? false,
                                });
      }

      // Most open tasks first, then the smaller device count first among ties. Example: A (5 open,
      // 40 devices), B (5 open, 12 devices) and C (8 open) sort as C, B, A. LINQ ordering is
      // stable, so full ties keep the order of the records.
      var sortedDrawings = drawingsWithScores.OrderByDescending(d => d.OpenTasksCount)
         .ThenBy(d => d.RelevanceScore)
         .ToList();

      if (sortedDrawings.Count <= 0)
      {
         return sortedDrawings;
      }

      // Only the top three scores are logged; missing positions are logged as 0.
      var topThree = sortedDrawings.Take(3).ToList();
      Logger.LogInformation("GetDrawingsWithRelevanceScoresAsync: Found {Count} drawings for work package {WorkPackageId}. " +
                            "Top 3 scores: [{Top1Score:F2}, {Top2Score:F2}, {Top3Score:F2}]. Elapsed: {Elapsed}",
         sortedDrawings.Count, workPackageId,
         topThree.Count > 0 ? topThree[0].RelevanceScore : 0,
         topThree.Count > 1 ? topThree[1].RelevanceScore : 0,
         topThree.Count > 2 ? topThree[2].RelevanceScore : 0,
         StopwatchUtils.GetElapsedTime(startTimestamp));

      return sortedDrawings;
   }

   /// <summary>
   /// Runs two queries: task-to-drawing rows, then device counts per drawing. The two are merged
   /// and filtered in memory.
   /// </summary>
   private static async Task<List<WorkPackageRelevantDrawingsRecord>> GetWorkPackageRelevantDrawingsRecordsAsync(
      DataContext dc, long workPackageId, CancellationToken ct)
   {
      // Task and drawing are joined through device (a drawing holds no SR of its own). Distinct
      // removes duplicates when a device appears on a drawing more than once.
      var relevantDrawingRows = await dc.Set<ImmsTask>()
                                        .Where(task => task.SrId == workPackageId &&
                                                       task.DeviceId != null &&
                                                       dc.Set<Device>().Any(device => device.Id == task.DeviceId && !device.Disabled))
                                        .Join(dc.Set<DrawingAssembly>().Where(drawingDevice => drawingDevice.Drawing != null),
                                              task => task.DeviceId,
                                              drawingDevice => drawingDevice.DeviceId,
                                              (task, drawingDevice) => new DrawingTaskProjection
                                                                       {
                                                                          SrId = task.SrId!.Value,
                                                                          DrawingId = drawingDevice.DrawingId!.Value,
                                                                          DrawingName = drawingDevice.Drawing!.Name,
                                                                          TaskId = task.Id,
                                                                          Status = task.Status,
                                                                       })
                                        .Distinct()
                                        .ToListAsync(ct);

      // No task lies on any drawing, so the device count query is skipped.
      if (relevantDrawingRows.Count == 0)
      {
         return [];
      }

      // Distinct drawing ids keep the IN list of the count query minimal.
      var drawingIds = relevantDrawingRows.Select(row => row.DrawingId).Distinct().ToList();
      // Counts distinct enabled devices over the whole drawing, not just the devices that have
      // tasks in this package.
      var deviceCountsByDrawing = await dc.Set<DrawingAssembly>()
                                          .Where(drawingDevice => drawingIds.Contains(drawingDevice.DrawingId!.Value) &&
                                                                  drawingDevice.Device != null &&
                                                                  !drawingDevice.Device.Disabled)
                                          .GroupBy(drawingDevice => drawingDevice.DrawingId!.Value)
                                          .Select(group => new
                                                           {
                                                              DrawingId = group.Key,
                                                              DeviceCount = group.Select(it => it.DeviceId!.Value)
                                                                                 .Distinct()
                                                                                 .Count(),
                                                           })
                                          .ToDictionaryAsync(it => it.DrawingId,
                                                             it => it.DeviceCount,
                                                             ct);

      // Groups rows per drawing. TotalTasksCount counts distinct task ids, and OpenTasksCount
      // counts distinct ids whose status IsOpen. Drawings with no open task are dropped, and a
      // drawing missing from the count map gets DeviceCount 0. Example: tasks 1 (open), 2
      // (completed) and 3 (open) on drawing 9 give total 3 and open 2.
      return relevantDrawingRows.GroupBy(row => new { row.SrId, row.DrawingId, row.DrawingName })
                                .Select(group => new WorkPackageRelevantDrawingsRecord
                                                 {
                                                    SrId = group.Key.SrId,
                                                    DrawingId = group.Key.DrawingId,
                                                    DrawingName = group.Key.DrawingName,
                                                    DeviceCount = deviceCountsByDrawing.GetValueOrDefault(group.Key.DrawingId),
                                                    TotalTasksCount = group.Select(t => t.TaskId).Distinct().Count(),
                                                    OpenTasksCount = group.Where(t => t.Status.IsOpen())
                                                                          .Select(t => t.TaskId)
                                                                          .Distinct()
                                                                          .Count(),
                                                 })
                                .Where(record => record.OpenTasksCount > 0)
                                .ToList();
   }

   /// <summary>
   /// Gets the top relevant drawing for a work package, including relevance score and
   /// whether it was recently viewed. Runs the full relevance scoring pipeline and
   /// returns the first drawing of the sorted result.
   /// </summary>
   protected async Task<TopDrawingResult> GetTopDrawingAsync(DataContext dc,
                                                             long        workPackageId,
                                                             IDrawingManager drawingManager,
                                                             CancellationToken ct)
   {
      // Passes no recently viewed map, so IsRecentlyViewed is always false in this result.
      var drawings = await GetDrawingsWithRelevanceScoresAsync(
         dc, workPackageId,
         currentUserId: null, null,
         drawingManager,
         ct);

      // Null means no drawing of the package has an open task.
      if (drawings.Count == 0)
      {
         return null;
      }

      // After sorting, the first entry is the drawing with the most open tasks.
      var top = drawings[0];
      return new TopDrawingResult
             {
                DrawingId = top.DrawingId,
                DrawingName = top.DrawingName,
                RelevanceScore = top.RelevanceScore,
                OpenTasksCount = top.OpenTasksCount,
                TotalTasksCount = top.TotalTasksCount,
                IsRecentlyViewed = top.IsRecentlyViewed,
             };
   }

   // ============================================================================
   // In-memory evaluation filters
   // ============================================================================

   /// <summary>
   /// Returns IDs of work packages that have started but not yet finished all tasks.
   /// </summary>
   protected static List<long> FilterInProgress(List<WorkPackageEvaluationData> evaluationData)
   {
      ArgumentNullException.ThrowIfNull(evaluationData);

      // Requires at least one completed task and fewer completed than total tasks.
      return evaluationData.Where(wp => wp.TotalTasks > 0 &&
                                        wp.CompletedTasks > 0 &&
                                        wp.CompletedTasks < wp.TotalTasks)
                           .Select(wp => wp.WorkPackageId)
                           .ToList();
   }

   /// <summary>
   /// Returns IDs of work packages that have tasks but no due date assigned (unscheduled).
   /// </summary>
   protected static List<long> FilterUnscheduled(List<WorkPackageEvaluationData> evaluationData)
   {
      ArgumentNullException.ThrowIfNull(evaluationData);

      // A missing SR due date counts as unscheduled only when the package has tasks.
      return evaluationData.Where(wp => IsUnscheduled(wp.SrDueDate) && wp.TotalTasks > 0)
                           .Select(wp => wp.WorkPackageId)
                           .ToList();
   }

   /// <summary>
   /// Returns IDs of work packages with tasks whose due date falls after today and on or before
   /// <paramref name="dueSoonDate"/>.
   /// </summary>
   protected static List<long> FilterDueSoon(List<WorkPackageEvaluationData> evaluationData,
                                              DateTime now, DateTime dueSoonDate)
   {
      ArgumentNullException.ThrowIfNull(evaluationData);
      // Drops the time of day from now. Today is excluded because FilterDueToday covers it.
      // Example: with dueSoonDate set to 14 days after today, packages due tomorrow through day 14
      // match.
      var nowDate = now.Date;
      return evaluationData.Where(wp => wp.SrDueDate.HasValue && wp.SrDueDate.Value.Date > nowDate &&
                                        wp.SrDueDate.Value.Date <= dueSoonDate &&
                                        wp.TotalTasks > 0)
                           .Select(wp => wp.WorkPackageId)
                           .ToList();
   }

   /// <summary>
   /// Returns IDs of work packages with tasks whose due date has already passed.
   /// </summary>
   protected static List<long> FilterPastDue(List<WorkPackageEvaluationData> evaluationData, DateTime nowDate)
   {
      ArgumentNullException.ThrowIfNull(evaluationData);

      // nowDate is compared as given, so it must be a date at midnight; otherwise packages due
      // today would also match as past due.
      return evaluationData.Where(wp => wp.SrDueDate.HasValue && wp.SrDueDate.Value.Date < nowDate &&
                                         wp.TotalTasks > 0)
                           .Select(wp => wp.WorkPackageId)
                           .ToList();
   }

   /// <summary>
   /// Returns IDs of work packages with tasks whose due date is today.
   /// </summary>
   protected static List<long> FilterDueToday(List<WorkPackageEvaluationData> evaluationData, DateTime nowDate)
   {
      ArgumentNullException.ThrowIfNull(evaluationData);

      // An equality test on dates, so nowDate must carry no time of day for any package to match.
      return evaluationData.Where(wp => wp.SrDueDate.HasValue && wp.SrDueDate.Value.Date == nowDate &&
                                         wp.TotalTasks > 0)
                           .Select(wp => wp.WorkPackageId)
                           .ToList();
   }

   /// <summary>
   /// Returns IDs of work packages that should have started per P6 data but have no completed tasks.
   /// </summary>
   protected static List<long> FilterShouldBeInProgress(List<WorkPackageEvaluationData> evaluationData, DateTime nowDate)
   {
      ArgumentNullException.ThrowIfNull(evaluationData);

      // Started per P6 means a planned start before today while no task is completed yet.
      return evaluationData.Where(wp => wp.TotalTasks > 0 &&
                                         wp.CompletedTasks == 0 &&
                                         wp.P6PlannedStartDate.HasValue &&
                                         wp.P6PlannedStartDate.Value.Date < nowDate)
                           .Select(wp => wp.WorkPackageId)
                           .ToList();
   }

   /// <summary>
   /// Returns IDs of started work packages that are near completion (at least 85% but under 100% of
   /// units done, or at most 5 open tasks with units under 100%).
   /// </summary>
   protected static List<long> FilterCloseouts(List<WorkPackageEvaluationData> evaluationData)
   {
      ArgumentNullException.ThrowIfNull(evaluationData);

      return evaluationData.Where(wp =>
                               {
                                  // Packages with no tasks, or with no completed task, are never
                                  // closeouts.
                                  if (wp.TotalTasks <= 0 || wp.CompletedTasks <= 0)
                                  {
                                     return false;
                                  }

                                  var unitsPercentage = wp.UnitsPercentage;
                                  var open = wp.OpenTasksCount;
                                  // Both branches require units below 100%. Examples: units 90
                                  // qualifies; units 50 with 4 open qualifies; units 50 with 6
                                  // open does not; units 100 with 0 open does not.
                                  return (unitsPercentage >= CloseoutUnitsThreshold &&
                                          unitsPercentage < 100.0) ||
                                         (open <= CloseoutOpenTasksThreshold && wp.UnitsPercentage < 100.0);
                               })
                           .Select(wp => wp.WorkPackageId)
                           .ToList();
   }

   // ============================================================================
   // Shared types
   // ============================================================================

   /// <summary>Pre-fetched per-work-package data used by all evaluator filters.</summary>
   protected sealed record WorkPackageEvaluationData
   {
      public required long WorkPackageId { get; init; }
      public required WorkPackageTaskProgressStatus Status { get; init; }
      /// <summary>
      /// Percentage on a 0–100 scale, compared against the 85 and 100 thresholds.
      /// </summary>
      public required double UnitsPercentage { get; init; }
      /// <summary>
      /// Read directly by FilterCloseouts, so it must already hold the open task count when the row
      /// is built.
      /// </summary>
      public required int OpenTasksCount { get; init; }
      public required int CompletedTasks { get; init; }
      public required int TotalTasks { get; init; }
      public required DateTime? P6PlannedStartDate { get; init; }
      public required DateTime? P6PlannedFinishDate { get; init; }
      /// <summary>
      /// The SR due date that drives the unscheduled, due-today, due-soon and past-due filters.
      /// </summary>
      public required DateTime? SrDueDate { get; init; }
   }

   /// <summary>
   /// Flat row that EF projects from the task-to-drawing join. Distinct is applied over all of its
   /// columns in SQL, which removes duplicate rows when a device sits on a drawing more than once.
   /// </summary>
   private sealed class DrawingTaskProjection
   {
      public long SrId { get; init; }
      public long DrawingId { get; init; }
      public string DrawingName { get; init; }
      public long TaskId { get; init; }
      public TaskStatus? Status { get; init; }
   }

   /// <summary>
   /// Per-drawing summary for one work package, turned into DrawingWithRelevanceScore by the
   /// scoring method.
   /// </summary>
   private sealed class WorkPackageRelevantDrawingsRecord
   {
      public long SrId { get; init; }
      public long DrawingId { get; init; }
      public string DrawingName { get; init; }
      public int OpenTasksCount { get; init; }
      public int TotalTasksCount { get; init; }
      /// <summary>
      /// Distinct enabled devices on the whole drawing, and 0 when the count query returned nothing
      /// for it.
      /// </summary>
      public int DeviceCount { get; init; }
   }
}
