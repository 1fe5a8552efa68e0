/*
 * Maps a subscriber option in both directions. The shared option mapping runs first and sets
 * identity and the owning subscription. The subscribed person is then mapped through IMapper.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionPersonMapper
{
	internal static Data.Entities.SRSubscriptionPerson Map(Client.SRSubscriptionPerson_DTO input, Data.Entities.SRSubscriptionPerson output, IMapper mapper)
	{
		SRSubscriptionOptionMapper.Map(input, output, mapper);

		output.Person = mapper.Map<Data.Entities.Person>(input.Person);

		return output;
	}

	internal static Client.SRSubscriptionPerson_DTO Map(Data.Entities.SRSubscriptionPerson input, Client.SRSubscriptionPerson_DTO output, IMapper mapper)
	{
		SRSubscriptionOptionMapper.Map(input, output, mapper);

		output.Person = mapper.Map<Client.Person_DTO>(input.Person);

		return output;
	}
}
