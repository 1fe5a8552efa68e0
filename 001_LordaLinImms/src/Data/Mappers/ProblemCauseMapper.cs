/*
 * Converts problem causes between DTO and entity, starting with the hierarchical-object fields
 * from HierarchicalObjectMapper. The user references and related collections are converted through
 * the supplied mapper. Collections become an ObservableHashSet on the entity side and an array on
 * the DTO side.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class ProblemCauseMapper
{
	internal static Entities.ProblemCause Map(Client.ProblemCause_DTO input, Entities.ProblemCause output, IMapper mapper)
	{
		HierarchicalObjectMapper.Map( input, output, mapper );
		output.Approved = input.Approved;
		output.ApprovedBy = mapper.Map<Entities.User>( input.ApprovedBy );
		output.Category = input.Category;
		output.Created = input.Created;
		output.CreatedBy = mapper.Map<Entities.User>( input.CreatedBy );
		// The null-conditional chain keeps a null DeviceIssues as null. A non-null collection is
		// converted by the Map extension and gathered into an ObservableHashSet.
		output.DeviceIssues = input.DeviceIssues?.Map<Entities.DeviceIssue>( mapper )?.ToObservableHashSet();
		output.LastModified = input.LastModified;
		output.Order = input.Order;
		// Srs follows the same rule: null stays null, and a present collection becomes an
		// ObservableHashSet of entities.
		output.Srs = input.Srs?.Map<Entities.SR>( mapper )?.ToObservableHashSet();
		output.Updated = input.Updated;
		output.UpdatedBy = mapper.Map<Entities.User>( input.UpdatedBy );

		return output;
	}

	internal static Client.ProblemCause_DTO Map(Entities.ProblemCause input, Client.ProblemCause_DTO output, IMapper mapper)
	{
		HierarchicalObjectMapper.Map( input, output, mapper );
		output.Approved = input.Approved;
		output.ApprovedBy = mapper.Map<Client.User_DTO>( input.ApprovedBy );
		output.Category = input.Category;
		output.Created = input.Created;
		output.CreatedBy = mapper.Map<Client.User_DTO>( input.CreatedBy );
		// In this direction the converted collection is turned into an array, and a null
		// collection again yields null.
		output.DeviceIssues = input.DeviceIssues?.Map<Client.DeviceIssue_DTO>( mapper )?.ToArray();
		output.LastModified = input.LastModified;
		output.Order = input.Order;
		output.Srs = input.Srs?.Map<Client.SR_DTO>( mapper )?.ToArray();
		output.Updated = input.Updated;
		output.UpdatedBy = mapper.Map<Client.User_DTO>( input.UpdatedBy );

		return output;
	}
}
