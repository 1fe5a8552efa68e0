/*
 * Builds the details model for one case, or returns null when no case has the requested ID.
 * Execute loads the case through CaseQueries, then runs a second query for the case's last state
 * update, which feeds the status name. It then assembles the model from the entity's related data
 * and the injected time zone offset provider. GetResolveBefore reduces the per-device
 * resolve-before states to one value. Elapsed time is logged on both the found and not-found
 * paths.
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
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Gets stable UI details for one SR.
/// </summary>
public class GetCaseDetailsModelAction(long caseId, ITimeZoneOffsetProvider timeZoneOffsetProvider) : IDataAction<CaseDetailsModel>
{
  private readonly long caseId = caseId;
  private readonly ITimeZoneOffsetProvider timeZoneOffsetProvider = timeZoneOffsetProvider;
  private readonly Microsoft.Extensions.Logging.ILogger logger = Logging.GetLogger<GetCaseDetailsModelAction>();

  private const string TypeName = nameof(GetCaseDetailsModelAction);

  public async Task<CaseDetailsModel?> Execute(DataContext dc, CancellationToken ct = default)
  {
    ArgumentNullException.ThrowIfNull(dc);
    ct.ThrowIfCancellationRequested();

    // Taken before any query, so the elapsed time logged on either return path covers all of
    // Execute's database work.
    var startTimestamp = Stopwatch.GetTimestamp();

    this.logger.LogInformation("Executing {TypeName} ...", TypeName);

    var entity = await CaseQueries
        .GetCaseAsync(dc, this.caseId, ct)
        .ConfigureAwait(false);

    // The not-found path also logs completion and elapsed time, so every run that gets past the
    // argument checks logs a completion line.
    if (entity == null)
    {
      this.logger.LogWarning("{TypeName}: Case with ID {CaseId} not found.", TypeName, this.caseId);
      this.logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
          TypeName,
          StopwatchUtils.GetElapsedTime(startTimestamp)
      );
      return null;
    }

    // This is a separate query from the entity load, and it projects only LastStateUpdate for the
    // row matching caseId. When nothing matches, FirstOrDefaultAsync yields null, and that value
    // is still passed to CaseAction.GetStatusName.
    var stateUpdateRecord = await dc.Set<SR>()
        .GetLastStateUpdate()
        .Where(it => it.Id == this.caseId)
        .Select(it => it.LastStateUpdate)
        .FirstOrDefaultAsync(ct)
        .ConfigureAwait(false);

    // Materialized once, so the joined Assignee text and AssigneeCount come from the same list.
    var assignees = entity.GetAssignees()
        .Select(it => it.FullName)
        .ToArray();

    var resolveBefore = GetResolveBefore(entity);

    var model = new CaseDetailsModel
    {
      SyncId = entity.SyncId,
      FieldBehaviorModel = new SRFieldBehaviorListModel(
        entity.Category,
        dc.GetSRCategoryStateFieldBehaviors(entity),
        false
      ),
      Rule = entity.SourceRule?.Name,
      Description = entity.SummaryTrimmed(),
      Symptom = string.Join(", ", entity.GetSymptoms().Select(it => it.Name?.Trim())),
      Category = entity.Category?.Name,
      Priority = entity.Priority?.Name,
      PriorityColor = entity.Priority?.Color ?? default,
      Status = CaseAction.GetStatusName(stateUpdateRecord, entity.State, true),
      StatusColor = entity.State?.Color ?? default,
      ResolveBefore = resolveBefore?.Name,
      ResolveBeforeColor = resolveBefore?.Color ?? default,
      Location = entity.Location,
      Assignee = string.Join(", ", assignees),
      AssigneeCount = assignees.Length,
      DueDate = entity.DueDate,
      DueDateType = entity.GetDueDateType(),
      IsPastDue = entity.IsPastDue(),
      TasksProgress = entity.ResolveTasksProgress(),
      UnitsCompleteString = entity.ResolveUnitsCompleteString(),
      TimeZoneId = entity.Contract?.Calendar?.TimeZoneId,
      TimeZoneOffset = this.timeZoneOffsetProvider.GetOffsetString(entity.Contract?.Calendar?.TimeZoneId),
      Drawing = entity.DrawingPin?.Drawing
    };

    this.logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
        TypeName,
        StopwatchUtils.GetElapsedTime(startTimestamp)
    );

    return model;
  }

  /// <summary>
  /// Returns the resolve-before state only when every device has one and all share the same Id. For
  /// example, Ids 5 and 5 give the state with Id 5, while 5 and 7 give null. A case with no devices
  /// also gives null, because the loop never runs.
  /// </summary>
  private static DeviceState? GetResolveBefore(SR @case)
  {
    DeviceState? resolveBefore = null;

    foreach (var device in @case.Devices)
    {
      // Stops early at the first device whose state is missing or whose Id differs from the one
      // seen so far.
      if (device.ResolveBefore == null || (resolveBefore != null && device.ResolveBefore.Id != resolveBefore.Id))
      {
        return null;
      }

      resolveBefore = device.ResolveBefore;
    }

    return resolveBefore;
  }
}
