/*
 * Converts resolutions between DTO and entity. EntityWithIdMapper fills the identity fields, then
 * scalar fields such as approval state, timestamps and Uuid are assigned directly. The user
 * references and related collections go through the supplied mapper, with collections stored as an
 * ObservableHashSet on the entity side and an array on the DTO side.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class ResolutionMapper
{
	internal static Entities.Resolution Map(Client.Resolution_DTO input, Entities.Resolution output, IMapper mapper)
	{
		EntityWithIdMapper.Map( input, output, mapper );
		output.Approved = input.Approved;
		output.ApprovedBy = mapper.Map<Entities.User>( input.ApprovedBy );
		output.Created = input.Created;
		output.CreatedBy = mapper.Map<Entities.User>( input.CreatedBy );
		output.Description = input.Description;
		// The null-conditional chain leaves a null DeviceIssues as null. Otherwise the converted
		// items are gathered into an ObservableHashSet for the entity.
		output.DeviceIssues = input.DeviceIssues?.Map<Entities.DeviceIssue>( mapper )?.ToObservableHashSet();
		output.Disabled = input.Disabled;
		output.LastModified = input.LastModified;
		output.Name = input.Name;
		output.Srs = input.Srs?.Map<Entities.SR>( mapper )?.ToObservableHashSet();
		output.Updated = input.Updated;
		output.UpdatedBy = mapper.Map<Entities.User>( input.UpdatedBy );
		output.Uuid = input.Uuid;

		return output;
	}

	internal static Client.Resolution_DTO Map(Entities.Resolution input, Client.Resolution_DTO output, IMapper mapper)
	{
		EntityWithIdMapper.Map( input, output, mapper );
		output.Approved = input.Approved;
		output.ApprovedBy = mapper.Map<Client.User_DTO>( input.ApprovedBy );
		output.Created = input.Created;
		output.CreatedBy = mapper.Map<Client.User_DTO>( input.CreatedBy );
		output.Description = input.Description;
		// In this direction the converted device issues become an array, and a null collection
		// again stays null.
		output.DeviceIssues = input.DeviceIssues?.Map<Client.DeviceIssue_DTO>( mapper )?.ToArray();
		output.Disabled = input.Disabled;
		output.LastModified = input.LastModified;
		output.Name = input.Name;
		// Srs is handled like DeviceIssues: null is kept, and a present collection is converted
		// and turned into an array.
		output.Srs = input.Srs?.Map<Client.SR_DTO>( mapper )?.ToArray();
		output.Updated = input.Updated;
		output.UpdatedBy = mapper.Map<Client.User_DTO>( input.UpdatedBy );
		output.Uuid = input.Uuid;

		return output;
	}
}
