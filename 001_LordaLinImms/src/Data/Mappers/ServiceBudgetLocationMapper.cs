/*
 * Maps the link between a service budget and a location in both directions. Each direction runs
 * the id-level base mapping and then sends the location and the budget through the shared mapper
 * one after the other, so both ends arrive in the type that matches the output object.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class ServiceBudgetLocationMapper
{
	internal static ServiceBudgetLocation Map(ServiceBudgetLocation_DTO input, ServiceBudgetLocation output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);
		output.Location = mapper.Map<Location>(input.Location);
		output.ServiceBudget = mapper.Map<ServiceBudget>(input.ServiceBudget);
		return output;
	}

	internal static ServiceBudgetLocation_DTO Map(ServiceBudgetLocation input, ServiceBudgetLocation_DTO output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);
		output.Location = mapper.Map<Location_DTO>(input.Location);
		output.ServiceBudget = mapper.Map<ServiceBudget_DTO>(input.ServiceBudget);
		return output;
	}
}
