/*
 * Copies an SR subscription between its client DTO and its database entity, in both directions.
 * Each direction first lets EntityWithIdMapper copy the shared identity fields. It then copies the
 * scalar fields directly and sends every nested object and collection element back through the
 * shared IMapper. Entity collections are rebuilt as EF Core ObservableHashSet instances, which is
 * why the change-tracking namespace is imported. DTO collections come back as arrays.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionMapper
{
	/// <summary>
	/// Fills the entity the caller passes in and returns that same instance, so an existing entity
	/// is updated rather than replaced.
	/// </summary>
	internal static Data.Entities.SRSubscription Map(Client.SRSubscription_DTO input, Data.Entities.SRSubscription output, IMapper mapper)
	{
		// Identity fields come from EntityWithIdMapper; the rest of this method copies only
		// subscription-specific members.
		EntityWithIdMapper.Map(input, output, mapper);

		// Each collection assignment replaces the whole set rather than merging into it. A null
		// DTO collection sets the entity property to null, and an empty one gives an empty set.
		// For example, three Devices in the DTO become a new three-element ObservableHashSet, and
		// any devices the entity held before are dropped. Being a hash set, it merges elements
		// that are equal under their type's equality into one.
		output.AtRiskMetrics = input.AtRiskMetrics?.Map<Data.Entities.SRSubscriptionAtRiskMetric>(mapper).ToObservableHashSet();
		output.Categories = input.Categories?.Map<Data.Entities.SRSubscriptionSRCategory>(mapper).ToObservableHashSet();
		output.Contracts = input.Contracts?.Map<Data.Entities.SRSubscriptionContract>(mapper).ToObservableHashSet();
		// Single references such as CreatedBy and Sr go straight to the mapper with no null check
		// here, so null handling is left to IMapper.Map.
		output.CreatedBy = mapper.Map<Data.Entities.User>(input.CreatedBy);
		output.CreatedByAdmin = input.CreatedByAdmin;
		output.Devices = input.Devices?.Map<Data.Entities.SRSubscriptionDevice>(mapper).ToObservableHashSet();
		output.DeviceTypes = input.DeviceTypes?.Map<Data.Entities.SRSubscriptionDeviceType>(mapper).ToObservableHashSet();
		output.Events = input.Events?.Map<Data.Entities.SRSubscriptionEvent>(mapper).ToObservableHashSet();
		output.InvoiceStateReasons = input.InvoiceStateReasons?.Map<Data.Entities.SRSubscriptionInvoiceStateReason>(mapper).ToObservableHashSet();
		output.InvoiceStates = input.InvoiceStates?.Map<Data.Entities.SRSubscriptionInvoiceState>(mapper).ToObservableHashSet();
		output.Locations = input.Locations?.Map<Data.Entities.SRSubscriptionLocation>(mapper).ToObservableHashSet();
		output.Name = input.Name;
		output.PastDueMetrics = input.PastDueMetrics?.Map<Data.Entities.SRSubscriptionPastDueMetric>(mapper).ToObservableHashSet();
		output.Priorities = input.Priorities?.Map<Data.Entities.SRSubscriptionPriority>(mapper).ToObservableHashSet();
		output.Sr = mapper.Map<Data.Entities.SR>(input.Sr);
		output.StateReasons = input.StateReasons?.Map<Data.Entities.SRSubscriptionSRStateReason>(mapper).ToObservableHashSet();
		output.States = input.States?.Map<Data.Entities.SRSubscriptionSRState>(mapper).ToObservableHashSet();
		output.Subscribers = input.Subscribers?.Map<Data.Entities.SRSubscriptionPerson>(mapper).ToObservableHashSet();
		output.Symptoms = input.Symptoms?.Map<Data.Entities.SRSubscriptionSymptom>(mapper).ToObservableHashSet();
		output.WtStateReasons = input.WtStateReasons?.Map<Data.Entities.SRSubscriptionWTStateReason>(mapper).ToObservableHashSet();
		output.WtStates = input.WtStates?.Map<Data.Entities.SRSubscriptionWTState>(mapper).ToObservableHashSet();

		return output;
	}

	/// <summary>
	/// Mirrors the entity mapping above for the client side, again filling and returning the DTO
	/// that was passed in.
	/// </summary>
	internal static Client.SRSubscription_DTO Map(Data.Entities.SRSubscription input, Client.SRSubscription_DTO output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);

		// Collections become arrays here with the same null propagation: a null entity set gives a
		// null array, not an empty one.
		output.AtRiskMetrics = input.AtRiskMetrics?.Map<Client.SRSubscriptionAtRiskMetric_DTO>(mapper).ToArray();
		output.Categories = input.Categories?.Map<Client.SRSubscriptionSRCategory_DTO>(mapper).ToArray();
		output.Contracts = input.Contracts?.Map<Client.SRSubscriptionContract_DTO>(mapper).ToArray();
		output.CreatedBy = mapper.Map<Client.User_DTO>(input.CreatedBy);
		output.CreatedByAdmin = input.CreatedByAdmin;
		output.Devices = input.Devices?.Map<Client.SRSubscriptionDevice_DTO>(mapper).ToArray();
		output.DeviceTypes = input.DeviceTypes?.Map<Client.SRSubscriptionDeviceType_DTO>(mapper).ToArray();
		output.Events = input.Events?.Map<Client.SRSubscriptionEvent_DTO>(mapper).ToArray();
		output.InvoiceStateReasons = input.InvoiceStateReasons?.Map<Client.SRSubscriptionInvoiceStateReason_DTO>(mapper).ToArray();
		output.InvoiceStates = input.InvoiceStates?.Map<Client.SRSubscriptionInvoiceState_DTO>(mapper).ToArray();
		output.Locations = input.Locations?.Map<Client.SRSubscriptionLocation_DTO>(mapper).ToArray();
		output.Name = input.Name;
		output.PastDueMetrics = input.PastDueMetrics?.Map<Client.SRSubscriptionPastDueMetric_DTO>(mapper).ToArray();
		output.Priorities = input.Priorities?.Map<Client.SRSubscriptionPriority_DTO>(mapper).ToArray();
		output.Sr = mapper.Map<Client.SR_DTO>(input.Sr);
		output.StateReasons = input.StateReasons?.Map<Client.SRSubscriptionSRStateReason_DTO>(mapper).ToArray();
		output.States = input.States?.Map<Client.SRSubscriptionSRState_DTO>(mapper).ToArray();
		output.Subscribers = input.Subscribers?.Map<Client.SRSubscriptionPerson_DTO>(mapper).ToArray();
		output.Symptoms = input.Symptoms?.Map<Client.SRSubscriptionSymptom_DTO>(mapper).ToArray();
		output.WtStateReasons = input.WtStateReasons?.Map<Client.SRSubscriptionWTStateReason_DTO>(mapper).ToArray();
		output.WtStates = input.WtStates?.Map<Client.SRSubscriptionWTState_DTO>(mapper).ToArray();

		return output;
	}
}
