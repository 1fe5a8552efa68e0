using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Actions
{
  public sealed class GetWorkPackageSweepPlanAction : WorkPackageAction, IDataAction<Models.WorkPackageSweepPlan>
  {
    private const string TypeName = nameof(GetWorkPackageSweepPlanAction);

    #region Properties
    public long WorkPackageId { get; init; }
    public long DrawingId { get; init; }
    #endregion Properties

    /// <summary>
    /// Get the sweep plan for the drawing in the work package.
    /// Devices with open tasks become the sweep targets.
    /// </summary>
    /// <param name="dc"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    public async Task<Models.WorkPackageSweepPlan> Execute(DataContext dc, CancellationToken ct = default)
    {
      // guard input arguments
      ArgumentNullException.ThrowIfNull(dc, nameof(dc));
      if (this.WorkPackageId == 0) throw new InvalidOperationException(nameof(this.WorkPackageId));
      if (this.DrawingId == 0) throw new InvalidOperationException(nameof(this.DrawingId));

      // start stopwatch
      long totalWatchStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
      // log start of action
      Logger.LogInformation("Executing {TypeName} ...", TypeName);

      // default
      var auto = new Models.WorkPackageSweepPlan()
      {
        DrawingId = this.DrawingId,
        WorkPackageId = this.WorkPackageId,
      };

      // get devices with open tasks
      var targetDeviceTaskSummaries = await GetDevicesWithOpenTasksAsync(dc, WorkPackageId, DrawingId, ct);
      if (targetDeviceTaskSummaries.Count == 0)
      {
        Logger.LogWarning("{TypeName}: drawing {DrawingId} has no devices with open tasks", TypeName, DrawingId);

        // log elasped time and exit
        Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}.", TypeName, totalWatchStartTimestamp.GetElapsedTime());
        return auto;
      }

      // create sweep targets ordered with most open tasks first
      var targets = targetDeviceTaskSummaries
      .OrderByDescending(it => it.InProgressTaskCount > 0)
      .ThenByDescending(it => it.OpenTaskCount)
      .ThenByDescending(it => it.LatestActivityDate)
      .ThenBy(it => it.DeviceName ?? string.Empty)
      .ToList();

      // log elasped time and exit
      Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}. Targets={TargetCount}", TypeName, totalWatchStartTimestamp.GetElapsedTime(), targets.Count);

      // return computed sweep plan
      return new Models.WorkPackageSweepPlan
      {
        DrawingId = this.DrawingId,
        WorkPackageId = this.WorkPackageId,
        Targets = targets
      };
    }
  }
}
