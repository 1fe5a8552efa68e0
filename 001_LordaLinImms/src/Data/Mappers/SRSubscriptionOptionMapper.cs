/*
 * Maps a subscription option between DTO and entity. Identity fields go through
 * EntityWithIdMapper, then the owning subscription goes through IMapper. The person and priority
 * option mappers call this as their base step.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionOptionMapper
{
	internal static Data.Entities.SRSubscriptionOption Map(Client.SRSubscriptionOption_DTO input, Data.Entities.SRSubscriptionOption output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);

		output.Subscription = mapper.Map<Data.Entities.SRSubscription>(input.Subscription);

		return output;
	}

	internal static Client.SRSubscriptionOption_DTO Map(Data.Entities.SRSubscriptionOption input, Client.SRSubscriptionOption_DTO output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);

		output.Subscription = mapper.Map<Client.SRSubscription_DTO>(input.Subscription);

		return output;
	}
}
