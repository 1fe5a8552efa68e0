/*
 * Converts SMS contract notification rules between DTO and entity. Names, order, priority, times,
 * identifiers and the assignee, creator, on-call and watcher values are copied directly, while the
 * contract, the person and both audit users are mapped through the shared mapper. Both directions
 * handle the same fifteen fields.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SmsContractNotificationRuleMapper
{
	internal static SmsContractNotificationRule Map(SmsContractNotificationRule_DTO input, SmsContractNotificationRule output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);
		// Assignee, Creator and Watcher are assigned as they are, whereas Person below is
		// converted to the person type of the target.
		output.Assignee = input.Assignee;
		output.Contract = mapper.Map<Contract>(input.Contract);
		output.Created = input.Created;
		output.CreatedBy = mapper.Map<User>(input.CreatedBy);
		output.Creator = input.Creator;
		output.Name = input.Name;
		output.NotificationTime = input.NotificationTime;
		output.OnCall = input.OnCall;
		output.Order = input.Order;
		output.Person = mapper.Map<Person>(input.Person);
		output.PriorityEnum = input.PriorityEnum;
		output.Updated = input.Updated;
		// The creating and updating users are mapped independently, so the two can resolve to
		// different objects.
		output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
		output.Uuid = input.Uuid;
		output.Watcher = input.Watcher;
		return output;
	}

	internal static SmsContractNotificationRule_DTO Map(SmsContractNotificationRule input, SmsContractNotificationRule_DTO output, IMapper mapper)
	{
		// The id-level base mapping runs before any field, in the same order as the entity
		// direction.
		EntityWithIdMapper.Map(input, output, mapper);
		output.Assignee = input.Assignee;
		output.Contract = mapper.Map<Contract_DTO>(input.Contract);
		output.Created = input.Created;
		output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
		output.Creator = input.Creator;
		output.Name = input.Name;
		output.NotificationTime = input.NotificationTime;
		output.OnCall = input.OnCall;
		output.Order = input.Order;
		output.Person = mapper.Map<Person_DTO>(input.Person);
		output.PriorityEnum = input.PriorityEnum;
		output.Updated = input.Updated;
		output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);
		output.Uuid = input.Uuid;
		output.Watcher = input.Watcher;
		return output;
	}
}
