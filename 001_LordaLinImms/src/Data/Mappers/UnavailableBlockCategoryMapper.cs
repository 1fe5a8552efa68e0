/*
 * Copies an unavailable-block category between its client DTO and its data entity, in both
 * directions. EntityWithIdMapper first fills the shared base fields, and then Description,
 * Disabled and Name are copied by value. Each overload fills the output instance it was given and
 * returns that same instance.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class UnavailableBlockCategoryMapper
{
  internal static LordaLin.Imms.Data.Entities.UnavailableBlockCategory Map(
    LordaLin.Imms.Client.UnavailableBlockCategory_DTO input,
    LordaLin.Imms.Data.Entities.UnavailableBlockCategory output, 
    IMapper mapper)
  {
    EntityWithIdMapper.Map(input, output, mapper);
    output.Description = input.Description;
    output.Disabled = input.Disabled;
    output.Name = input.Name;
    return output;
  }

  internal static LordaLin.Imms.Client.UnavailableBlockCategory_DTO Map(
    LordaLin.Imms.Data.Entities.UnavailableBlockCategory input,
    LordaLin.Imms.Client.UnavailableBlockCategory_DTO output, 
    IMapper mapper)
  {
    EntityWithIdMapper.Map(input, output, mapper);
    output.Description = input.Description;
    output.Disabled = input.Disabled;
    output.Name = input.Name;
    return output;
  }
} // class
