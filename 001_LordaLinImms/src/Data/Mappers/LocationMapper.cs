/*
 * Converts locations both ways between the entity and the client transfer objects, with one
 * overload per pair of types. The _MDTO overloads cast to the plain DTO and delegate to it, so
 * field copying is shared. Each of the two DTO overloads first lets HierarchicalObjectMapper fill
 * the inherited hierarchy members. Related objects go through the passed mapper; collections
 * become observable hash sets on the entity side and arrays on the DTO side.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace LordaLin.Imms.Data.Mappers;

internal static class LocationMapper
{
	/// <summary>
	/// Runs the full DTO mapping first, then stores NotPermittedAttributesWithValues as one
	/// comma-joined string, so items a and b become "a,b". A null or empty list stores null rather
	/// than an empty string.
	/// </summary>
	internal static Location Map(Location_MDTO input, Location output, IMapper mapper)
	{
		_ = Map((Location_DTO)input, output, mapper);
		output.NotPermittedAttributesWithValues = input.NotPermittedAttributesWithValues is not null && input.NotPermittedAttributesWithValues.Count > 0
			? string.Join(",", input.NotPermittedAttributesWithValues)
			: (string?)null;

		return output;
	}

	/// <summary>
	/// Only the members shared with Location_DTO are filled here; the comma-joined
	/// NotPermittedAttributesWithValues is not read back, so that property keeps whatever output
	/// already held.
	/// </summary>
	internal static Location_MDTO Map(Location input, Location_MDTO output, IMapper mapper)
	{
		_ = Map(input, (Location_DTO)output, mapper);

		return output;
	}
#pragma warning disable MA0051 // Method is too long
	/// <summary>
	/// A null source collection leaves the matching entity collection null; the trailing ! only
	/// silences the nullability warning. Address and Geolocation pass the current output value as
	/// the mapping target instead of requesting a new object.
	/// </summary>
	internal static Location Map(Location_DTO input, Location output, IMapper mapper)
	{
		_ = HierarchicalObjectMapper.Map(input, output, mapper);
		output.Address = mapper.Map(input.Address, output.Address);
		output.Assets = input.Assets?.Map<Asset>(mapper).ToObservableHashSet()!;
		output.Category = input.Category;
		// On the DTO, custom field values of every kind sit in one CustomFieldValues list. Each
		// typed set here takes only the values of its own attribute type through OfType, so the
		// list is scanned once per kind, and values of any other type land in no set. A null list
		// leaves all five sets null.
		output.ChoiceFields = input.CustomFieldValues?.OfType<LocationAttributeChoice_DTO>().Map<LocationAttributeChoice>(mapper).ToObservableHashSet()!;
		output.Contracts = input.Contracts?.Map<ContractLocation>(mapper).ToObservableHashSet()!;
		output.Created = input.Created;
		output.CreatedBy = mapper.Map<User>(input.CreatedBy);
		output.Devices = input.Devices?.Map<Device>(mapper).ToObservableHashSet()!;
		output.DoubleFields = input.CustomFieldValues?.OfType<LocationAttributeDouble_DTO>().Map<LocationAttributeDouble>(mapper).ToObservableHashSet()!;
		output.FileFields = input.CustomFieldValues?.OfType<LocationAttributeFile_DTO>().Map<LocationAttributeFile>(mapper).ToObservableHashSet()!;
		output.Geolocation = mapper.Map(input.Geolocation, output.Geolocation);
		output.Locations = input.Locations?.Map<ServiceBudgetLocation>(mapper).ToObservableHashSet()!;
		output.LongFields = input.CustomFieldValues?.OfType<LocationAttributeLong_DTO>().Map<LocationAttributeLong>(mapper).ToObservableHashSet()!;
		output.MarkedForPurge = input.MarkedForPurge;
		output.PmPlanLocations = input.PmPlanLocations?.Map<PMPlanLocation>(mapper).ToObservableHashSet()!;
		output.StringFields = input.CustomFieldValues?.OfType<LocationAttributeString_DTO>().Map<LocationAttributeString>(mapper).ToObservableHashSet()!;
		output.TimeFields = input.CustomFieldValues?.OfType<LocationAttributeDatetime_DTO>().Map<LocationAttributeDatetime>(mapper).ToObservableHashSet()!;
		output.Type = mapper.Map<LocationType>(input.Type);
		output.Updated = input.Updated;
		output.UpdatedBy = mapper.Map<User?>(input.UpdatedBy);

		return output;
	}
#pragma warning restore MA0051 // Method is too long
#pragma warning disable MA0051 // Method is too long
	/// <summary>
	/// Going out, each typed entity set fills its own DTO property, such as ChoiceFields or
	/// DoubleFields, instead of being merged back into one list. Parent is mapped in this
	/// direction.
	/// </summary>
	internal static Location_DTO Map(Location input, Location_DTO output, IMapper mapper)
	{
		_ = HierarchicalObjectMapper.Map(input, output, mapper);
		output.Address = mapper.Map<Address_DTO>(input.Address);
		output.Assets = input.Assets?.Map<Asset_DTO>(mapper).ToArray();
		output.Category = input.Category;
		output.ChoiceFields = input.ChoiceFields?.Map<LocationAttributeChoice_DTO>(mapper).ToArray();
		output.Contracts = input.Contracts?.Map<ContractLocation_DTO>(mapper).ToArray();
		output.Created = input.Created;
		output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
		output.Devices = input.Devices?.Map<Device_DTO>(mapper).ToArray();
		output.DoubleFields = input.DoubleFields?.Map<LocationAttributeDouble_DTO>(mapper).ToArray();
		output.FileFields = input.FileFields?.Map<LocationAttributeFile_DTO>(mapper).ToArray();
		output.Geolocation = mapper.Map<Geolocation_DTO>(input.Geolocation);
		output.Locations = input.Locations?.Map<ServiceBudgetLocation_DTO>(mapper).ToArray();
		output.LongFields = input.LongFields?.Map<LocationAttributeLong_DTO>(mapper).ToArray();
		output.MarkedForPurge = input.MarkedForPurge;
		output.Parent = mapper.Map<Location_DTO>(input.Parent);
		output.PmPlanLocations = input.PmPlanLocations?.Map<PMPlanLocation_DTO>(mapper).ToArray();
		output.StringFields = input.StringFields?.Map<LocationAttributeString_DTO>(mapper).ToArray();
		output.TimeFields = input.TimeFields?.Map<LocationAttributeDatetime_DTO>(mapper).ToArray();
		output.Type = mapper.Map<LocationType_DTO>(input.Type);
		output.Updated = input.Updated;
		output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);

		return output;
	}
#pragma warning restore MA0051 // Method is too long
}
