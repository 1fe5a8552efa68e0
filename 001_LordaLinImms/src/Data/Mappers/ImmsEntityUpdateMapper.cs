/*
 * Converts entity-update records between the client DTO and the data entity in both directions.
 * Each method first lets EntityUpdateWithStateMapper fill the inherited state fields, then fills
 * the update's own properties. Single related objects are converted through the shared mapper,
 * collections are mapped element by element, and plain values such as the type and device build id
 * are copied. Both methods cover the same properties, so a property added to one direction must
 * also be added to the other to survive a round trip.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace LordaLin.Imms.Data.Mappers;

internal static class ImmsEntityUpdateMapper
{
	internal static ImmsEntityUpdate Map(ImmsEntityUpdate_DTO input, ImmsEntityUpdate output, IMapper mapper)
	{
		// The base call runs first, and the lines below then set only this type's own properties.
		EntityUpdateWithStateMapper.Map(input, output, mapper);

		// A null collection stays null. A non-null one is mapped item by item into an observable
		// hash set of entities, while the reverse direction produces arrays.
		output.Activities = input.Activities?.Map<Activity>(mapper).ToObservableHashSet();
		output.Asset = mapper.Map<Asset>(input.Asset);
		output.AutoProcessor = mapper.Map<AutoProcessor>(input.AutoProcessor);
		output.BillableLaborEntries = input.BillableLaborEntries?.Map<BillableLabor>(mapper).ToObservableHashSet();
		output.Device = mapper.Map<Device>(input.Device);
		output.DeviceBuildId = input.DeviceBuildId;
		output.FormData = mapper.Map<WorkFormData>(input.FormData);
		output.Invoice = mapper.Map<Invoice>(input.Invoice);
		output.Location = mapper.Map<Location>(input.Location);
		output.MaterialUsages = input.MaterialUsages?.Map<MaterialUsage>(mapper).ToObservableHashSet();
		output.MiscellaneousUsages = input.MiscellaneousUsages?.Map<MiscellaneousUsage>(mapper).ToObservableHashSet();
		output.Priority = mapper.Map<Priority>(input.Priority);
		output.Sr = mapper.Map<SR>(input.Sr);
		output.Task = mapper.Map<ImmsTask>(input.Task);
		// The triggering update is mapped as the general EntityUpdate type, not as this subtype.
		output.TriggerUpdate = mapper.Map<EntityUpdate>(input.TriggerUpdate);
		output.Type = input.Type;
		output.Wt = mapper.Map<WT>(input.Wt);

		return output;
	}

	internal static ImmsEntityUpdate_DTO Map(ImmsEntityUpdate input, ImmsEntityUpdate_DTO output, IMapper mapper)
	{
		EntityUpdateWithStateMapper.Map(input, output, mapper);

		output.Activities = input.Activities?.Map<Activity_DTO>(mapper).ToArray();
		output.Asset = mapper.Map<Asset_DTO>(input.Asset);
		output.AutoProcessor = mapper.Map<AutoProcessor_DTO>(input.AutoProcessor);
		output.BillableLaborEntries = input.BillableLaborEntries?.Map<BillableLabor_DTO>(mapper).ToArray();
		output.Device = mapper.Map<Device_DTO>(input.Device);
		output.DeviceBuildId = input.DeviceBuildId;
		output.FormData = mapper.Map<WorkFormData_DTO>(input.FormData);
		output.Invoice = mapper.Map<Invoice_DTO>(input.Invoice);
		output.Location = mapper.Map<Location_DTO>(input.Location);
		output.MaterialUsages = input.MaterialUsages?.Map<MaterialUsage_DTO>(mapper).ToArray();
		output.MiscellaneousUsages = input.MiscellaneousUsages?.Map<MiscellaneousUsage_DTO>(mapper).ToArray();
		output.Priority = mapper.Map<Priority_DTO>(input.Priority);
		output.Sr = mapper.Map<SR_DTO>(input.Sr);
		output.Task = mapper.Map<ImmsTask_DTO>(input.Task);
		output.TriggerUpdate = mapper.Map<EntityUpdate_DTO>(input.TriggerUpdate);
		output.Type = input.Type;
		output.Wt = mapper.Map<WT_DTO>(input.Wt);

		return output;
	}
}
