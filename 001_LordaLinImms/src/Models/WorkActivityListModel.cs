/*
 * Holds the list of work activity rows and the selected activity. It remembers the last specific
 * (not All) activity so the selection can return to it after switching to All work. The Reactive
 * attribute generates change-notifying WorkActivity and WorkActivities properties from the two
 * fields.
 */
using ReactiveUI.SourceGenerators;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace LordaLin.Imms.Models;

public sealed partial class WorkActivityListModel : BaseShouldReloadModel
{
    public sealed class WorkActivityModel : BaseFilterStateModel
    {
        public WorkActivity? WorkActivity { get; init; }

        public string UnitsName { get; set; }
        public double TotalUnitsCount { get; set; }
        public double CompletedUnitsCount { get; set; }

        /// <summary>
        /// Rows whose activity involves a task template are indented; null, All and State rows are
        /// not.
        /// </summary>
        public bool Indented => WorkActivity?.GetWorkActivityType() is Models.WorkActivity.Type.StateTaskTemplate or Models.WorkActivity.Type.TaskTemplate;

        /// <summary>
        /// Both counts are truncated to int before the division. For example, total 3.9 and
        /// completed 1.5 give 1*100/3 = 33%, and a total of 0.9 truncates to 0 and shows 0%.
        /// </summary>
        public string CompletedUnitsPercentage => ((int)TotalUnitsCount) > 0 ? $"{100 * (int)CompletedUnitsCount / (int)TotalUnitsCount}%" : "0%";

        private const double ComparisonPrecision = 0.00001;
        /// <summary>
        /// Progress is hidden when the unit total matches the inherited item total within 0.00001,
        /// or when it is exactly zero.
        /// </summary>
        public bool ShouldHideUnitsProgress => System.Math.Abs(TotalItemsCount - TotalUnitsCount) < ComparisonPrecision || TotalUnitsCount == 0;
    }

    [Reactive] private WorkActivity workActivity;
    [Reactive] private IReadOnlyCollection<WorkActivityModel> workActivities = System.ArraySegment<WorkActivityModel>.Empty;
    public IReadOnlyCollection<long> DeviceIds { get; init; } = System.ArraySegment<long>.Empty;
    public IReadOnlyCollection<long> WorkPackageIds { get; init; } = System.ArraySegment<long>.Empty;

    private WorkActivity? previousWorkActivity;

    /// <summary>
    /// A specific activity is remembered as the previous one. The first All selection with nothing
    /// remembered falls back to the first row's activity, or to AllWork. For example, choosing All
    /// on a new model whose first row is A leaves A remembered, and later All selections keep it.
    /// </summary>
    public void SetWorkActivity(WorkActivity workActivity)
    {
        if (!workActivity.IsAllWork)
        {
            previousWorkActivity = workActivity;
        }
        previousWorkActivity ??= InitialWorkActivity();

        WorkActivity = workActivity;
    }

    public void SetPreviousWorkActivity()
    {
        // If nothing was ever remembered, this falls back to AllWork.
        WorkActivity = previousWorkActivity ?? WorkActivity.AllWork;
    }

    // The WorkActivity which was used when the activity list was initialized
    private WorkActivity InitialWorkActivity() => WorkActivities.FirstOrDefault()?.WorkActivity ?? WorkActivity.AllWork;
}
