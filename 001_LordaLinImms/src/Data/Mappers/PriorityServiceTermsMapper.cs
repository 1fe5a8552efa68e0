/*
 * Converts priority service terms between DTO and entity. ServiceTermsMapper fills the shared
 * service-terms fields first, then the owning priority is converted through the supplied mapper
 * into the target side's type.
 */
namespace LordaLin.Imms.Data.Mappers;


internal static class PriorityServiceTermsMapper
{
	internal static Entities.PriorityServiceTerms Map(Client.PriorityServiceTerms_DTO input, Entities.PriorityServiceTerms output, IMapper mapper)
	{
		ServiceTermsMapper.Map( input, output, mapper );
		output.Priority = mapper.Map<Entities.Priority>( input.Priority );

		return output;
	}

	internal static Client.PriorityServiceTerms_DTO Map(Entities.PriorityServiceTerms input, Client.PriorityServiceTerms_DTO output, IMapper mapper)
	{
		ServiceTermsMapper.Map( input, output, mapper );
		output.Priority = mapper.Map<Client.Priority_DTO>( input.Priority );

		return output;
	}
}
