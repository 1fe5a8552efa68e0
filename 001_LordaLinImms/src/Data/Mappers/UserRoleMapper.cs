/*
 * Maps the link between a user and a role in both directions. EntityWithIdMapper fills the base
 * fields and ContainerId is copied as is. The role and the user are each mapped through the
 * IMapper into the types of the target side.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class UserRoleMapper
{
  internal static LordaLin.Imms.Data.Entities.UserRole Map(
    LordaLin.Imms.Client.UserRole_DTO input,
    LordaLin.Imms.Data.Entities.UserRole output, 
    IMapper mapper)
  {
    EntityWithIdMapper.Map(input, output, mapper);
    output.ContainerId = input.ContainerId;
    output.Role = mapper.Map<LordaLin.Imms.Data.Entities.Role>(input.Role);
    output.User = mapper.Map<LordaLin.Imms.Data.Entities.User>(input.User);
    return output;
  }

  internal static LordaLin.Imms.Client.UserRole_DTO Map(
    LordaLin.Imms.Data.Entities.UserRole input,
    LordaLin.Imms.Client.UserRole_DTO output, 
    IMapper mapper)
  {
    EntityWithIdMapper.Map(input, output, mapper);
    output.ContainerId = input.ContainerId;
    output.Role = mapper.Map<LordaLin.Imms.Client.Role_DTO>(input.Role);
    output.User = mapper.Map<LordaLin.Imms.Client.User_DTO>(input.User);
    return output;
  }
} // class
