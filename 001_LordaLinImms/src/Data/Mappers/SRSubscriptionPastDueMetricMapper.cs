/*
 * Maps a past-due metric by handing both directions entirely to
 * SRSubscriptionBenchmarkTimeMetricMapper; this type adds no fields beyond the ones that mapper
 * copies.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionPastDueMetricMapper
{
	internal static Data.Entities.SRSubscriptionPastDueMetric Map(Client.SRSubscriptionPastDueMetric_DTO input, Data.Entities.SRSubscriptionPastDueMetric output, IMapper mapper)
	{
		SRSubscriptionBenchmarkTimeMetricMapper.Map(input, output, mapper);

		return output;
	}

	internal static Client.SRSubscriptionPastDueMetric_DTO Map(Data.Entities.SRSubscriptionPastDueMetric input, Client.SRSubscriptionPastDueMetric_DTO output, IMapper mapper)
	{
		SRSubscriptionBenchmarkTimeMetricMapper.Map(input, output, mapper);

		return output;
	}
}
