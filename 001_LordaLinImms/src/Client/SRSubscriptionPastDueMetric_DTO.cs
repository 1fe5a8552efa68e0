/*
 * Concrete past-due metric option. It only fills in the class code default that the abstract
 * SRSubscriptionBenchmarkTimeMetric_DTO leaves unset.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: fa15e807fe627ff73901b7e667d40dc1

namespace LordaLin.Imms.Client;
public class SRSubscriptionPastDueMetric_DTO : SRSubscriptionBenchmarkTimeMetric_DTO
{
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "fa15e807fe627ff73901b7e667d40dc1";
}
