/*
 * Turns one SR case plus lookup maps keyed by case id into display-ready work package row values,
 * all computed once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

using DateTime = System.DateTime;

namespace LordaLin.Imms.Models;

public sealed class SplnxWorkPackageListModel : AbstractCaseListModel {

  public SplnxWorkPackageListModel(SR @case, Dictionary<long, List<string>> srIdsToAssigneeNamesMap,
                                   Dictionary<long, P6CustomFieldModel> p6CustomFieldModelsMap,
                                   Dictionary<long, (int completedTasks, int totalTasks)?> tasksProgressDictionary,
                                   bool isSelected) : base(@case) {
    // A missing id yields an empty list and a stored null stays null; both show NotSet, and the
    // three names A, B and C show as "A (+2)".
    List<string> assicatedUserNames = srIdsToAssigneeNamesMap.GetValueOrDefault(@case.Id, []);

    this.AssigneeName = assicatedUserNames == null || assicatedUserNames.Count == 0
        ? AppResources.NotSet
        : (assicatedUserNames.Count == 1)
            ? assicatedUserNames.First()
            : $"{assicatedUserNames.First()} (+{assicatedUserNames.Count - 1})";

    (int completedTasks, int totalTasks)? tasksProgress = tasksProgressDictionary.GetValueOrDefault(@case.Id);

    // A missing id gives a null tuple and "0.0%"; otherwise ConversionUtils receives the total
    // before the completed count.
    this.CompletedTasksPercent = tasksProgress.HasValue
        ? ConversionUtils.CompletionPercentage(tasksProgress.Value.totalTasks, tasksProgress.Value.completedTasks)
        : "0.0%";

    // Overdue when past due with no task completed yet, or when the last task finished after the
    // due date: due on the 10th with the last task completed on the 12th is overdue.
    this.IsWorkPackageOverdue = @case.IsPastDue() && !@case.LastTaskCompleted.HasValue
        || @case.LastTaskCompleted.HasValue && @case.DueDate.HasValue && @case.LastTaskCompleted.Value > @case.DueDate.Value;
    P6CustomFieldModel source;

    // A null entry is treated like a missing one, leaving all three P6 values empty.
    if(p6CustomFieldModelsMap.TryGetValue(@case.Id, out source) && source != null) {
      // In a custom format "/" is the current culture's date separator, so the text follows the
      // culture.
      this.P6PlannedStartDate = source.P6PlannedStartDate?.ToString("MM/dd/yy") ?? string.Empty;
      this.P6ActivityId = source.P6ActivityId;
      this.P6WbsId = source.P6WbsId;
    } else {
      this.P6PlannedStartDate = string.Empty;
      this.P6ActivityId = string.Empty;
      this.P6WbsId = string.Empty;
    }

    this.IsSelected = isSelected;
  }

  public string AssigneeName { get; }

  public string CompletedTasksPercent { get; }

  public string P6PlannedStartDate { get; }

  public string P6ActivityId { get; }

  public string P6WbsId { get; }

  public bool IsWorkPackageOverdue { get; }

  /// <summary>
  /// Falls back to NumberString when the P6 activity id is empty or whitespace.
  /// </summary>
  public string WorkPackageNumber => string.IsNullOrWhiteSpace(this.P6ActivityId) ? this.NumberString : this.P6ActivityId;

  public bool IsSelected { get; }
}
