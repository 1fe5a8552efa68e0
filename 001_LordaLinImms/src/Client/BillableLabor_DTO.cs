/*
 * Carries a billable labor entry as JSON: labor category, rate term, duration, hourly price,
 * description, disabled flag, and nested update and activity objects.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of BillableLabor.
    /// </summary>
    public class BillableLabor_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "3a559f2c9bca0e59aaa5b67fc1b25480";
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
        [JsonPropertyName("category")]
        public LaborCategory_DTO Category { get; set; }
        /// <summary>
        /// Nullable enum, so a missing rate term stays null.
        /// </summary>
        [JsonPropertyName("rate")]
        public RateTerm? Rate { get; set; }
        /// <summary>
        /// Nullable, so a missing duration is told apart from a duration of 0.
        /// </summary>
        [JsonPropertyName("duration")]
        public int? Duration { get; set; }
        /// <summary>
        /// The hourly rate is a nested Price_DTO, not a plain number.
        /// </summary>
        [JsonPropertyName("hourlyRate")]
        public Price_DTO HourlyRate { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        [JsonPropertyName("disabled")]
        public bool Disabled { get; set; }
        [JsonPropertyName("update")]
        public ImmsEntityUpdate_DTO Update { get; set; }
        [JsonPropertyName("activity")]
        public Activity_DTO Activity { get; set; }
    }
}
