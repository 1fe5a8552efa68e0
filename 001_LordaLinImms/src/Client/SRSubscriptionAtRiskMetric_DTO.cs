/*
 * Concrete at-risk metric option. It only fills in the class code default that the abstract
 * SRSubscriptionBenchmarkTimeMetric_DTO leaves unset.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 5c39d202467a8134075d99b57617ed97

namespace LordaLin.Imms.Client;
public class SRSubscriptionAtRiskMetric_DTO : SRSubscriptionBenchmarkTimeMetric_DTO
{
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "5c39d202467a8134075d99b57617ed97";
}
