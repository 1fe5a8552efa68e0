/*
 * One row of a WorkProgressReport_DTO for a child device and state, carrying task counts, an issue
 * count, hour figures and the dependency type. It implements IClassCode directly, so ClassCode is
 * virtual rather than an override.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkProgressReportDependency_DTO : IClassCode
    {
        [JsonPropertyName("actualHours")]
        public double ActualHours { get; set; }
        /// <summary>
        /// These are long counts with no range checks, so nothing here keeps CompletedTasks at or
        /// below AllTasks.
        /// </summary>
        [JsonPropertyName("allTasks")]
        public long AllTasks { get; set; }
        [JsonPropertyName("childDevice")]
        public Device_DTO ChildDevice { get; set; }
        [JsonPropertyName("childState")]
        public DeviceState_DTO ChildState { get; set; }
        [JsonPropertyName("completedTasks")]
        public long CompletedTasks { get; set; }
        [JsonPropertyName("count")]
        public int Count { get; set; }
        [JsonPropertyName("dependencyType")]
        public DeviceStateDependencyType? DependencyType { get; set; }
        [JsonPropertyName("hoursEstimate")]
        public double HoursEstimate { get; set; }
        /// <summary>
        /// Stored as sent; nothing in this class derives it from HoursEstimate and ActualHours.
        /// </summary>
        [JsonPropertyName("hoursRemaining")]
        public double HoursRemaining { get; set; }
        [JsonPropertyName("issues")]
        public long Issues { get; set; }
        [JsonPropertyName("report")]
        public WorkProgressReport_DTO Report { get; set; }
        [JsonPropertyName("classCode")]
        public virtual string ClassCode { get; set; } = "6b9c2a037e11ba414c9e324c27f1f650";
    }
}
