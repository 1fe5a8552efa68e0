/*
 * Carries a benchmark time metric as JSON: its name, description, disabled flag and metric type.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of BenchmarkTimeMetric.
    /// </summary>
    public class BenchmarkTimeMetric_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "4c0dc9a8c6f1952af4ec224a10c4c679";
        [JsonPropertyName("description")]
        public string Description { get; set; }
        [JsonPropertyName("disabled")]
        public bool Disabled { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        /// <summary>
        /// Nullable, so a metric without a type reads as null rather than the enum's zero value.
        /// </summary>
        [JsonPropertyName("type")]
        public MetricType? Type { get; set; }
    }
}
