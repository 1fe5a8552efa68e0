/*
 * Init-only daily report figures: issue identified and remediated counts, case counts per
 * category, task completions with display text, and activity counts. Activity hours arrive as a
 * preformatted string.
 */
using System.Collections.Generic;

namespace LordaLin.Imms.Models
{
    public sealed class MyDailyReportModel
    {
        public int IssuesIdentifiedCount { get; init; }
        public int IssuesRemediatedCount { get; init; }
        public ICollection<CaseCategoryCreatedCount> CaseCategoryCreatedCountMap { get; init; } = null!;
        public string TaskDisplayText { get; init; } = null!;
        public int TasksCompletedCount { get; init; }
        public bool ShouldShowActivitiesRow { get; init; }
        public int NumberOfActivitiesCreatedCount { get; init; }
        public string NumberOfHoursForCreatedActivitiesCount { get; init; } = null!;

        public sealed class CaseCategoryCreatedCount
        {
            public long Id { get; init; }
            public string Name { get; init; } = null!;
            public int Count { get; init; }
        }
    }
}
