/*
 * Timing record for one benchmark on an SR_DTO. It holds a target and milestone dates, elapsed
 * calendar and work times, compliance and status values, and flags for notices already sent. It
 * also carries a UUID and its own default class code.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class BenchmarkTime_DTO : EntityWithId_DTO, IHasUUID
    {
        /// <summary>
        /// Nullable bools have three states, and null, which is what a missing JSON value gives, is
        /// distinct from false.
        /// </summary>
        [JsonPropertyName("atRiskNotified")]
        public bool? AtRiskNotified { get; set; }

        [JsonPropertyName("calendarMilestone")]
        public int? CalendarMilestone { get; set; }

        [JsonPropertyName("compliance")]
        public SLACompliance? Compliance { get; set; }

        [JsonPropertyName("milestone")]
        public int? Milestone { get; set; }

        [JsonPropertyName("milestoneDate")]
        public System.DateTime? MilestoneDate { get; set; }

        /// <summary>
        /// The elapsed times are nullable ints with no unit stated here, while the timer start
        /// values below are longs.
        /// </summary>
        [JsonPropertyName("netCalendarTime")]
        public int? NetCalendarTime { get; set; }

        [JsonPropertyName("netWorkTime")]
        public int? NetWorkTime { get; set; }

        [JsonPropertyName("pastDueNotified")]
        public bool? PastDueNotified { get; set; }

        [JsonPropertyName("sr")]
        public SR_DTO Sr { get; set; }

        [JsonPropertyName("status")]
        public SLAStatus? Status { get; set; }

        [JsonPropertyName("targetDate")]
        public System.DateTime? TargetDate { get; set; }

        /// <summary>
        /// The timer start points are long numbers, not DateTime values like TargetDate and
        /// MilestoneDate.
        /// </summary>
        [JsonPropertyName("timerFirstStart")]
        public long? TimerFirstStart { get; set; }

        [JsonPropertyName("timerStart")]
        public long? TimerStart { get; set; }

        [JsonPropertyName("totalCalendarTime")]
        public int? TotalCalendarTime { get; set; }

        [JsonPropertyName("totalWorkTime")]
        public int? TotalWorkTime { get; set; }

        [JsonPropertyName("type")]
        public MetricType? Type { get; set; }

        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "22dfc4f47bb484b93459c3c6a9966cdf";
    }
}
