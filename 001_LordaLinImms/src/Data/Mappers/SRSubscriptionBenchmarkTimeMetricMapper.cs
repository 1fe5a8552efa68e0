/*
 * Maps SR subscription options tied to a benchmark time metric. SRSubscriptionOptionMapper fills
 * the generic option fields, and the metric is then converted through the injected IMapper. The
 * at-risk metric mapper calls this class, so any change here also changes at-risk subscriptions.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionBenchmarkTimeMetricMapper
{
    internal static Entities.SRSubscriptionBenchmarkTimeMetric Map(Client.SRSubscriptionBenchmarkTimeMetric_DTO input,
        Entities.SRSubscriptionBenchmarkTimeMetric output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);
        output.Metric = mapper.Map<Entities.BenchmarkTimeMetric>(input.Metric)!;
        return output;
    }

    internal static Client.SRSubscriptionBenchmarkTimeMetric_DTO Map(Entities.SRSubscriptionBenchmarkTimeMetric input,
        Client.SRSubscriptionBenchmarkTimeMetric_DTO output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);
        output.Metric = mapper.Map<Client.BenchmarkTimeMetric_DTO>(input.Metric)!;
        return output;
    }
}
