/*
 * Holds progress figures for one Device_DTO in one DeviceState_DTO. These are task counts, a
 * completion percent, an issue count, hour estimates and a completion status. It also has
 * per-child WorkProgressReportDependency_DTO rows and audit fields.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkProgressReport_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("actualHours")]
        public double ActualHours { get; set; }
        [JsonPropertyName("allTasks")]
        public long AllTasks { get; set; }
        /// <summary>
        /// Stored as a whole long, so it carries no fraction. Nothing here recomputes it from
        /// CompletedTasks and AllTasks, so an AllTasks of 0 is never divided by.
        /// </summary>
        [JsonPropertyName("completedPercent")]
        public long CompletedPercent { get; set; }
        [JsonPropertyName("completedTasks")]
        public long CompletedTasks { get; set; }
        [JsonPropertyName("created")]
        public DateTime? Created { get; set; }
        [JsonPropertyName("createdBy")]
        public User_DTO CreatedBy { get; set; }
        /// <summary>
        /// Each dependency points back to its report through Report, so the link is carried at both
        /// ends.
        /// </summary>
        [JsonPropertyName("dependencies")]
        public ICollection<WorkProgressReportDependency_DTO> Dependencies { get; set; }
        [JsonPropertyName("device")]
        public Device_DTO Device { get; set; }
        [JsonPropertyName("hoursEstimate")]
        public double HoursEstimate { get; set; }
        /// <summary>
        /// Received as sent; the class does not derive it as HoursEstimate minus ActualHours.
        /// </summary>
        [JsonPropertyName("hoursRemaining")]
        public double HoursRemaining { get; set; }
        [JsonPropertyName("issues")]
        public long Issues { get; set; }
        [JsonPropertyName("state")]
        public DeviceState_DTO State { get; set; }
        [JsonPropertyName("stateCompletion")]
        public DeviceStateCompletion? StateCompletion { get; set; }
        [JsonPropertyName("updated")]
        public DateTime? Updated { get; set; }
        [JsonPropertyName("updatedBy")]
        public User_DTO UpdatedBy { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "72ea6f15c82490882cd4ff9193ec779b";
    }
}
