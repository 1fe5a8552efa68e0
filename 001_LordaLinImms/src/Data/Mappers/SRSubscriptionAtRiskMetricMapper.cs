/*
 * At-risk metric subscriptions add no fields here, so both directions reuse
 * SRSubscriptionBenchmarkTimeMetricMapper. That mapper fills the subscription option fields and
 * the benchmark metric, and the supplied output object is returned.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionAtRiskMetricMapper
{
    internal static Entities.SRSubscriptionAtRiskMetric Map(Client.SRSubscriptionAtRiskMetric_DTO input,
        Entities.SRSubscriptionAtRiskMetric output,
        IMapper mapper)
    {
        SRSubscriptionBenchmarkTimeMetricMapper.Map(input, output, mapper);
        return output;
    }

    internal static Client.SRSubscriptionAtRiskMetric_DTO Map(Entities.SRSubscriptionAtRiskMetric input,
        Client.SRSubscriptionAtRiskMetric_DTO output,
        IMapper mapper)
    {
        SRSubscriptionBenchmarkTimeMetricMapper.Map(input, output, mapper);
        return output;
    }
}
