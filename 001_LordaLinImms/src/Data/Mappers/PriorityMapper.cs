/*
 * Converts priority records between the client DTO and the data entity, in both directions. Each
 * direction first has EntityWithIdMapper fill the shared identity fields on the output it is
 * given, then assigns the priority's own values one by one. The nested contract and service terms
 * are handed to the supplied IMapper for conversion. The caller supplies the output object, which
 * is filled in place and also returned, so the same call can update an existing object or populate
 * a fresh one.
 */
namespace LordaLin.Imms.Data.Mappers;


internal static class PriorityMapper
{
	/// <summary>
	/// DTO to entity. The threshold and warning values are assigned unchanged. Only Color and
	/// PriorityNum get a fallback, because on the DTO side those two can be null and the entity
	/// receives a substitute instead.
	/// </summary>
	internal static Entities.Priority Map(Client.Priority_DTO input, Entities.Priority output, IMapper mapper)
	{
		// The identity fields are written first, so the priority-specific assignments below land
		// on the same output object.
		EntityWithIdMapper.Map( input, output, mapper );
		output.AcknowledgeRealThreshold = input.AcknowledgeRealThreshold;
		output.AcknowledgeRealWarning = input.AcknowledgeRealWarning;
		output.AcknowledgeWorkThreshold = input.AcknowledgeWorkThreshold;
		output.AcknowledgeWorkWarning = input.AcknowledgeWorkWarning;
		// A null Color on the DTO is stored as the default value of the entity's Color type.
		// Mapping that entity back then gives the client the default, not null.
		output.Color = input.Color ?? default;
		// The contract is converted through the mapper rather than assigned, so the entity holds
		// an Entities.Contract and not the DTO type.
		output.Contract = mapper.Map<Entities.Contract>( input.Contract );
		output.Description = input.Description;
		output.Disabled = input.Disabled;
		output.InitialResponseRealThreshold = input.InitialResponseRealThreshold;
		output.InitialResponseRealWarning = input.InitialResponseRealWarning;
		output.InitialResponseWorkThreshold = input.InitialResponseWorkThreshold;
		output.InitialResponseWorkWarning = input.InitialResponseWorkWarning;
		output.LastModified = input.LastModified;
		output.Metric5RealThreshold = input.Metric5RealThreshold;
		output.Metric5RealWarning = input.Metric5RealWarning;
		output.Metric5WorkThreshold = input.Metric5WorkThreshold;
		output.Metric5WorkWarning = input.Metric5WorkWarning;
		output.Metric6RealThreshold = input.Metric6RealThreshold;
		output.Metric6RealWarning = input.Metric6RealWarning;
		output.Metric6WorkThreshold = input.Metric6WorkThreshold;
		output.Metric6WorkWarning = input.Metric6WorkWarning;
		output.Metric7RealThreshold = input.Metric7RealThreshold;
		output.Metric7RealWarning = input.Metric7RealWarning;
		output.Metric7WorkThreshold = input.Metric7WorkThreshold;
		output.Metric7WorkWarning = input.Metric7WorkWarning;
		output.Metric8RealThreshold = input.Metric8RealThreshold;
		output.Metric8RealWarning = input.Metric8RealWarning;
		output.Metric8WorkThreshold = input.Metric8WorkThreshold;
		output.Metric8WorkWarning = input.Metric8WorkWarning;
		output.Multiplier = input.Multiplier;
		output.Name = input.Name;
		output.OnSiteRealThreshold = input.OnSiteRealThreshold;
		output.OnSiteRealWarning = input.OnSiteRealWarning;
		output.OnSiteWorkThreshold = input.OnSiteWorkThreshold;
		output.OnSiteWorkWarning = input.OnSiteWorkWarning;
		output.PriorityEnum = input.PriorityEnum;
		// This is the same fallback as Color: a missing PriorityNum is stored as the default value
		// of the entity property's type.
		output.PriorityNum = input.PriorityNum ?? default;
		// PriorityServiceTermsMapper maps its own Priority back through the mapper, so these two
		// types refer to each other across this call.
		output.PriorityServiceTerms = mapper.Map<Entities.PriorityServiceTerms>( input.PriorityServiceTerms );
		output.ResolutionRealThreshold = input.ResolutionRealThreshold;
		output.ResolutionRealWarning = input.ResolutionRealWarning;
		output.ResolutionWorkThreshold = input.ResolutionWorkThreshold;
		output.ResolutionWorkWarning = input.ResolutionWorkWarning;

		return output;
	}

	/// <summary>
	/// Entity to DTO, the mirror of the method above. Here Color and PriorityNum are assigned with
	/// no fallback, so the DTO receives exactly what the entity holds, including a value defaulted
	/// by the other direction.
	/// </summary>
	internal static Client.Priority_DTO Map(Entities.Priority input, Client.Priority_DTO output, IMapper mapper)
	{
		EntityWithIdMapper.Map( input, output, mapper );
		output.AcknowledgeRealThreshold = input.AcknowledgeRealThreshold;
		output.AcknowledgeRealWarning = input.AcknowledgeRealWarning;
		output.AcknowledgeWorkThreshold = input.AcknowledgeWorkThreshold;
		output.AcknowledgeWorkWarning = input.AcknowledgeWorkWarning;
		output.Color = input.Color;
		output.Contract = mapper.Map<Client.Contract_DTO>( input.Contract );
		output.Description = input.Description;
		output.Disabled = input.Disabled;
		output.InitialResponseRealThreshold = input.InitialResponseRealThreshold;
		output.InitialResponseRealWarning = input.InitialResponseRealWarning;
		output.InitialResponseWorkThreshold = input.InitialResponseWorkThreshold;
		output.InitialResponseWorkWarning = input.InitialResponseWorkWarning;
		output.LastModified = input.LastModified;
		output.Metric5RealThreshold = input.Metric5RealThreshold;
		output.Metric5RealWarning = input.Metric5RealWarning;
		output.Metric5WorkThreshold = input.Metric5WorkThreshold;
		output.Metric5WorkWarning = input.Metric5WorkWarning;
		output.Metric6RealThreshold = input.Metric6RealThreshold;
		output.Metric6RealWarning = input.Metric6RealWarning;
		output.Metric6WorkThreshold = input.Metric6WorkThreshold;
		output.Metric6WorkWarning = input.Metric6WorkWarning;
		output.Metric7RealThreshold = input.Metric7RealThreshold;
		output.Metric7RealWarning = input.Metric7RealWarning;
		output.Metric7WorkThreshold = input.Metric7WorkThreshold;
		output.Metric7WorkWarning = input.Metric7WorkWarning;
		output.Metric8RealThreshold = input.Metric8RealThreshold;
		output.Metric8RealWarning = input.Metric8RealWarning;
		output.Metric8WorkThreshold = input.Metric8WorkThreshold;
		output.Metric8WorkWarning = input.Metric8WorkWarning;
		output.Multiplier = input.Multiplier;
		output.Name = input.Name;
		output.OnSiteRealThreshold = input.OnSiteRealThreshold;
		output.OnSiteRealWarning = input.OnSiteRealWarning;
		output.OnSiteWorkThreshold = input.OnSiteWorkThreshold;
		output.OnSiteWorkWarning = input.OnSiteWorkWarning;
		output.PriorityEnum = input.PriorityEnum;
		output.PriorityNum = input.PriorityNum;
		// The service terms are converted to the DTO type through the mapper, just as the contract
		// is above.
		output.PriorityServiceTerms = mapper.Map<Client.PriorityServiceTerms_DTO>( input.PriorityServiceTerms );
		output.ResolutionRealThreshold = input.ResolutionRealThreshold;
		output.ResolutionRealWarning = input.ResolutionRealWarning;
		output.ResolutionWorkThreshold = input.ResolutionWorkThreshold;
		output.ResolutionWorkWarning = input.ResolutionWorkWarning;

		return output;
	}
}
