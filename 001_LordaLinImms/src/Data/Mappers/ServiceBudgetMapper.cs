/*
 * Converts service budgets between DTO and entity form. Dates, name and number are copied directly
 * and the allotted price is mapped into its existing target, while the contract, users, categories
 * and locations go through the shared mapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class ServiceBudgetMapper
{
	internal static ServiceBudget Map(ServiceBudget_DTO input, ServiceBudget output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);
		// The current allotted price on the entity is handed to the mapper as the destination, and
		// the result is assigned back.
		output.Allotted = mapper.Map<Price_DTO, Price>(input.Allotted, output.Allotted);
		// A null category list stays null; otherwise each link is mapped and gathered into an
		// observable hash set. Locations follow the same rule below.
		output.Categories = input.Categories?.Map<ServiceBudgetCategory>(mapper)?.ToObservableHashSet();
		output.Contract = mapper.Map<Contract>(input.Contract);
		output.Created = input.Created;
		output.CreatedBy = mapper.Map<User>(input.CreatedBy);
		output.End = input.End;
		output.Locations = input.Locations?.Map<ServiceBudgetLocation>(mapper)?.ToObservableHashSet();
		output.Name = input.Name;
		output.Number = input.Number;
		output.Start = input.Start;
		output.Updated = input.Updated;
		output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
		return output;
	}

	internal static ServiceBudget_DTO Map(ServiceBudget input, ServiceBudget_DTO output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);
		output.Allotted = mapper.Map<Price, Price_DTO>(input.Allotted, output.Allotted);
		// Toward the DTO both link lists become arrays instead, and null lists stay null.
		output.Categories = input.Categories?.Map<ServiceBudgetCategory_DTO>(mapper)?.ToArray();
		output.Contract = mapper.Map<Contract_DTO>(input.Contract);
		output.Created = input.Created;
		output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
		output.End = input.End;
		output.Locations = input.Locations?.Map<ServiceBudgetLocation_DTO>(mapper)?.ToArray();
		output.Name = input.Name;
		output.Number = input.Number;
		output.Start = input.Start;
		output.Updated = input.Updated;
		output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);
		return output;
	}
}
