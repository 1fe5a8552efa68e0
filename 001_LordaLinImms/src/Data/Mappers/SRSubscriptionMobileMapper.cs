/*
 * Maps the link between an SR and a subscribing person in two client shapes. The bare Person_DTO
 * form works only as a child of an SR_DTO mapping and takes its SR from the mapping context's
 * parent. The XDTO form carries both sides explicitly. Each form keys the link on the SR and the
 * person together.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionMobileMapper
{
	/// <summary>
	/// The explicit cast throws InvalidCastException if the parent input is not an SR_DTO.
	/// </summary>
	internal static object MapCompositeKey(Client.Person_DTO input, MappingContext context)
		=> UniqueKey.CompositeOf(UniqueKey.Of((Client.SR_DTO)context.Parent.Input), UniqueKey.Of(input));

	internal static Data.Entities.SRSubscriptionMobile Map(Client.Person_DTO input, Data.Entities.SRSubscriptionMobile output, IMapper mapper)
	{
		output.Sr = (Data.Entities.SR)mapper.Context.Parent.Output;
		output.Person = mapper.Map<Data.Entities.Person>(input);

		return output;
	}

	internal static Client.Person_DTO Map(Data.Entities.SRSubscriptionMobile input, Client.Person_DTO output, IMapper mapper)
	{
		// The passed output is not used; the result is whatever the mapper produces for the linked
		// person.
		return mapper.Map<Client.Person_DTO>(input.Person);
	}

	internal static object MapCompositeKey(Client.SRSubscriptionMobile_XDTO input, MappingContext context)
		=> UniqueKey.CompositeOf(UniqueKey.Of(input.Sr), UniqueKey.Of(input.Person));

	internal static Data.Entities.SRSubscriptionMobile Map(Client.SRSubscriptionMobile_XDTO input, Data.Entities.SRSubscriptionMobile output, IMapper mapper)
	{
		output.Sr = mapper.Map<Data.Entities.SR>(input.Sr);
		output.Person = mapper.Map<Data.Entities.Person>(input.Person);

		return output;
	}

	internal static Client.SRSubscriptionMobile_XDTO Map(Data.Entities.SRSubscriptionMobile input, Client.SRSubscriptionMobile_XDTO output, IMapper mapper)
	{
		output.Sr = mapper.Map<Client.SR_DTO>(input.Sr);
		output.Person = mapper.Map<Client.Person_DTO>(input.Person);

		return output;
	}
}
