/*
 * Abstract base of the at-risk and past-due metric options, tying a subscription option to one
 * benchmark time metric.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 940a505175b3756f31c27975f08b406a

namespace LordaLin.Imms.Client;
/// <summary>
/// Abstract class
/// </summary>
public abstract class SRSubscriptionBenchmarkTimeMetric_DTO : SRSubscriptionOption_DTO
{
    /// <summary>
    /// No default here; concrete subclasses supply one.
    /// </summary>
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; }

    [JsonPropertyName("metric")]
    public virtual BenchmarkTimeMetric_DTO? Metric { get; set; }
}
