/*
 * Maps the link between a service budget and an SR category in both directions. Each direction
 * runs the id-level base mapping and then maps the category and the budget separately through the
 * shared mapper, so each end arrives in the entity or DTO type that matches the output.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class ServiceBudgetCategoryMapper
{
	internal static ServiceBudgetCategory Map(ServiceBudgetCategory_DTO input, ServiceBudgetCategory output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);
		output.Category = mapper.Map<SRCategory>(input.Category);
		output.ServiceBudget = mapper.Map<ServiceBudget>(input.ServiceBudget);
		return output;
	}

	internal static ServiceBudgetCategory_DTO Map(ServiceBudgetCategory input, ServiceBudgetCategory_DTO output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);
		output.Category = mapper.Map<SRCategory_DTO>(input.Category);
		output.ServiceBudget = mapper.Map<ServiceBudget_DTO>(input.ServiceBudget);
		return output;
	}
}
