/*
 * Describes the drawings relevant to one work package, with per-drawing task counts turned into
 * percentages and labels, plus the start-sweep prompt state.
 */
namespace LordaLin.Imms.Models;

public sealed class WorkPackageDetailsRelevantDrawingsModel : BaseShouldReloadModel
{
    public string? WorkPackageName { get; set; }
    public string? P6ActivityId { get; set; }
    public bool IsStartSweepVisible { get; set; }
    public string? StartSweepText { get; set; }
    public List<WorkPackageDetailsRelevantDrawingModel> RelevantDrawings { get; set; } = [];

    public sealed record WorkPackageDetailsRelevantDrawingModel
    {
        public long WorkPackageId { get; init; }
        public required long DrawingId { get; init; }
        public required string DrawingName { get; init; }
        public double OpenTasksCount { get; init; }
        public double TotalTasksCount { get; init; }
        public bool IsResumeIconVisible { get; init; }
        public double RelevanceScore { get; init; }

        public int TaskPercentage
        {
            get
            {
                // Guards the division, so a drawing with no tasks reports 0%.
                if (TotalTasksCount <= 0)
                {
                    return 0;
                }

                var completedTasks = TotalTasksCount - OpenTasksCount;
                var rawPercentage = completedTasks / TotalTasksCount * 100;

                // Example: 4 total and 1 open gives 75. More open than total tasks would give a
                // negative value, which the clamp turns into 0.
                return (int)Math.Clamp(Math.Round(rawPercentage), 0, 100);
            }
        }

        public string TaskProgressLabel
        {
            get
            {
                // The counts are doubles cast to int for display, which drops any fraction.
                var completedTasks = TotalTasksCount > 0 ? TotalTasksCount - OpenTasksCount : 0;
                return $"{(int)completedTasks}/{(int)TotalTasksCount} ({TaskPercentage}% )";
            }
        }

        public string TaskPercentageLabel => $"T: {TaskPercentage}%";

        /// <summary>
        /// Only exactly 1.0 takes the singular resource; other values, including fractions, use
        /// default double formatting with the plural resource.
        /// </summary>
        public string OpenTaskCountLabel => OpenTasksCount == 1.0
            ? "1 " + AppResources.OpenTask
            : $"{OpenTasksCount} {AppResources.OpenTasks}";

        /// <summary>
        /// The int cast means a fractional count below 1, such as 0.5, hides the resume icon.
        /// </summary>
        public bool ShowResume => IsResumeIconVisible && (int)OpenTasksCount > 0;
    }
}
