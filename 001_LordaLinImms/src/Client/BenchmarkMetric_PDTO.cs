/*
 * Projection of a benchmark metric: calendar and plain milestones as nullable ints, a milestone
 * date, and a type held as a string rather than the MetricType enum used by BenchmarkTime_DTO.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class BenchmarkMetric_PDTO : GenericDescribed_PDTO
    {
        [JsonPropertyName("calendarMilestone")]
        public int? CalendarMilestone { get; set; }

        [JsonPropertyName("milestone")]
        public int? Milestone { get; set; }

        [JsonPropertyName("milestoneDate")]
        public System.DateTime? MilestoneDate { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; }

    }
}
