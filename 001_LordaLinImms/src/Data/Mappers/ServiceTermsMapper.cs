/*
 * Maps service terms in both directions. Costs and payment terms go through the shared mapper,
 * labor rates become an observable set or an array, and the price multiplier is copied as is.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class ServiceTermsMapper
{
	internal static ServiceTerms Map(ServiceTerms_DTO input, ServiceTerms output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);
		// Toward the entity the existing cost objects are passed to the mapper as destinations.
		// The reverse direction passes none, so it assigns whatever the mapper returns.
		output.EstimatedCost = mapper.Map<Price_DTO, Price>(input.EstimatedCost, output.EstimatedCost);
		output.InitialTripCost = mapper.Map<Price_DTO, Price>(input.InitialTripCost, output.InitialTripCost);
		// A null labor rate list stays null; otherwise each rate is mapped before being collected.
		output.LaborRates = input.LaborRates?.Map<LaborRate>(mapper)?.ToObservableHashSet();
		output.PaymentTerms = mapper.Map<PaymentTerms>(input.PaymentTerms);
		output.PriceMultiplier = input.PriceMultiplier;
		return output;
	}

	internal static ServiceTerms_DTO Map(ServiceTerms input, ServiceTerms_DTO output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);
		output.EstimatedCost = mapper.Map<Price_DTO>(input.EstimatedCost);
		output.InitialTripCost = mapper.Map<Price_DTO>(input.InitialTripCost);
		output.LaborRates = input.LaborRates?.Map<LaborRate_DTO>(mapper)?.ToArray();
		output.PaymentTerms = mapper.Map<PaymentTerms_DTO>(input.PaymentTerms);
		output.PriceMultiplier = input.PriceMultiplier;
		return output;
	}
}
