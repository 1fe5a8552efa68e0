/*
 * Maps a user history record between its client DTO and its data entity. PersonHistoryMapper fills
 * the person-history fields first. Then name, status, rules acceptance and creation time are
 * copied, and the authentication provider, the creating user and the recorded user go through the
 * IMapper into target-side types.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class UserHistoryMapper
{
  internal static LordaLin.Imms.Data.Entities.UserHistory Map(
    LordaLin.Imms.Client.UserHistory_DTO input,
    LordaLin.Imms.Data.Entities.UserHistory output, 
    IMapper mapper)
  {
    // The assignments below run after this base call, so they overwrite any field it also sets.
    PersonHistoryMapper.Map(input, output, mapper);
    output.AuthenticationProvider = mapper.Map<LordaLin.Imms.Data.Entities.AuthenticationProvider>(input.AuthenticationProvider);
    output.Created = input.Created;
    output.CreatedBy = mapper.Map<LordaLin.Imms.Data.Entities.User>(input.CreatedBy);
    output.Name = input.Name;
    output.RulesAccepted = input.RulesAccepted;
    output.Status = input.Status;
    output.User = mapper.Map<LordaLin.Imms.Data.Entities.User>(input.User);
    return output;
  }

  internal static LordaLin.Imms.Client.UserHistory_DTO Map(
    LordaLin.Imms.Data.Entities.UserHistory input,
    LordaLin.Imms.Client.UserHistory_DTO output, 
    IMapper mapper)
  {
    PersonHistoryMapper.Map(input, output, mapper);
    output.AuthenticationProvider = mapper.Map<LordaLin.Imms.Client.AuthenticationProvider_DTO>(input.AuthenticationProvider);
    output.Created = input.Created;
    output.CreatedBy = mapper.Map<LordaLin.Imms.Client.User_DTO>(input.CreatedBy);
    output.Name = input.Name;
    output.RulesAccepted = input.RulesAccepted;
    output.Status = input.Status;
    output.User = mapper.Map<LordaLin.Imms.Client.User_DTO>(input.User);
    return output;
  }
} // class
