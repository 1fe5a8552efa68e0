/*
 * Converts job numbers between JobNumber_DTO and the JobNumber entity. Each direction lets
 * EntityWithIdMapper fill the identifier and copies the job-code parts and flags directly. It maps
 * the creating user, the updating user and the customer as new objects through the IMapper. It
 * also converts the contract and location link collections.
 */
namespace LordaLin.Imms.Data.Mappers;

using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

internal static class JobNumberMapper
{
	internal static JobNumber Map( JobNumber_DTO input, JobNumber output, IMapper mapper )
	{
		EntityWithIdMapper.Map( input, output, mapper );

		output.BusinessUnit = input.BusinessUnit;
		output.Company = input.Company;
		output.CompositeJobNumber = input.CompositeJobNumber;
		// A null collection becomes null on the output, replacing any existing set. Otherwise each
		// link is mapped and stored in an observable hash set, and the same holds for Locations
		// below.
		output.Contracts = input.Contracts?.Map<ContractJobNumber>( mapper ).ToObservableHashSet();
		output.Created = input.Created;
		output.CreatedBy = mapper.Map<User>( input.CreatedBy );
		output.Customer = mapper.Map<Organization>( input.Customer );
		output.Disabled = input.Disabled;
		output.Division = input.Division;
		output.Federal = input.Federal;
		output.Job = input.Job;
		output.Locations = input.Locations?.Map<ContractLocation>( mapper ).ToObservableHashSet();
		output.Name = input.Name;
		output.SubJob = input.SubJob;
		output.Updated = input.Updated;
		output.UpdatedBy = mapper.Map<User>( input.UpdatedBy );

		return output;
	}

	internal static JobNumber_DTO Map( JobNumber input, JobNumber_DTO output, IMapper mapper )
	{
		EntityWithIdMapper.Map( input, output, mapper );

		output.BusinessUnit = input.BusinessUnit;
		output.Company = input.Company;
		output.CompositeJobNumber = input.CompositeJobNumber;
		// Outbound, the same collections become arrays, and null still maps to null.
		output.Contracts = input.Contracts?.Map<ContractJobNumber_DTO>( mapper ).ToArray();
		output.Created = input.Created;
		output.CreatedBy = mapper.Map<User_DTO>( input.CreatedBy );
		output.Customer = mapper.Map<Organization_DTO>( input.Customer );
		output.Disabled = input.Disabled;
		output.Division = input.Division;
		output.Federal = input.Federal;
		output.Job = input.Job;
		output.Locations = input.Locations?.Map<ContractLocation_DTO>( mapper ).ToArray();
		output.Name = input.Name;
		output.SubJob = input.SubJob;
		output.Updated = input.Updated;
		output.UpdatedBy = mapper.Map<User_DTO>( input.UpdatedBy );

		return output;
	}
}
