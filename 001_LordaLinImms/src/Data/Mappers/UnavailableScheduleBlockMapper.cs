/*
 * Converts an unavailable schedule block between its client DTO and its data entity, in both
 * directions. EntityWithIdMapper fills the base fields, and plain values such as the start and end
 * times, the description and the audit timestamps are copied. Each linked object (assignee,
 * category, creator, updater) is handed back to the shared IMapper, so its own mapper builds the
 * target-side type.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class UnavailableScheduleBlockMapper
{
  internal static LordaLin.Imms.Data.Entities.UnavailableScheduleBlock Map(
    LordaLin.Imms.Client.UnavailableScheduleBlock_DTO input,
    LordaLin.Imms.Data.Entities.UnavailableScheduleBlock output, 
    IMapper mapper)
  {
    EntityWithIdMapper.Map(input, output, mapper);
    // These references use the one-argument mapper.Map<T>, which is not given the output's current
    // value. The object each one ends up as is decided by the IMapper.
    output.Assignee = mapper.Map<LordaLin.Imms.Data.Entities.User>(input.Assignee);
    output.Category = mapper.Map<LordaLin.Imms.Data.Entities.UnavailableBlockCategory>(input.Category);
    output.Created = input.Created;
    output.CreatedBy = mapper.Map<LordaLin.Imms.Data.Entities.User>(input.CreatedBy);
    output.Description = input.Description;
    output.EndDateTime = input.EndDateTime;
    output.StartDateTime = input.StartDateTime;
    output.Updated = input.Updated;
    output.UpdatedBy = mapper.Map<LordaLin.Imms.Data.Entities.User>(input.UpdatedBy);
    return output;
  }

  internal static LordaLin.Imms.Client.UnavailableScheduleBlock_DTO Map(
    LordaLin.Imms.Data.Entities.UnavailableScheduleBlock input,
    LordaLin.Imms.Client.UnavailableScheduleBlock_DTO output, 
    IMapper mapper)
  {
    EntityWithIdMapper.Map(input, output, mapper);
    output.Assignee = mapper.Map<LordaLin.Imms.Client.User_DTO>(input.Assignee);
    output.Category = mapper.Map<LordaLin.Imms.Client.UnavailableBlockCategory_DTO>(input.Category);
    output.Created = input.Created;
    output.CreatedBy = mapper.Map<LordaLin.Imms.Client.User_DTO>(input.CreatedBy);
    output.Description = input.Description;
    output.EndDateTime = input.EndDateTime;
    output.StartDateTime = input.StartDateTime;
    output.Updated = input.Updated;
    output.UpdatedBy = mapper.Map<LordaLin.Imms.Client.User_DTO>(input.UpdatedBy);
    return output;
  }
} // class
