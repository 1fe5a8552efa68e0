/*
 * Maps a priority option in both directions. The shared option mapping runs first for identity and
 * subscription. PriorityEnum is then copied as is, with no conversion between client and entity.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionPriorityMapper
{
	internal static Data.Entities.SRSubscriptionPriority Map(Client.SRSubscriptionPriority_DTO input, Data.Entities.SRSubscriptionPriority output, IMapper mapper)
	{
		SRSubscriptionOptionMapper.Map(input, output, mapper);

		output.PriorityEnum = input.PriorityEnum;

		return output;
	}

	internal static Client.SRSubscriptionPriority_DTO Map(Data.Entities.SRSubscriptionPriority input, Client.SRSubscriptionPriority_DTO output, IMapper mapper)
	{
		SRSubscriptionOptionMapper.Map(input, output, mapper);

		output.PriorityEnum = input.PriorityEnum;

		return output;
	}
}
