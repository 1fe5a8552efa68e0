/*
 * Copies a user's mobile session in both directions. DataComponentMapper fills the shared
 * component fields, and then the mobile application id and device token are copied unchanged onto
 * the given output. That same output is returned, and no value is transformed on the way.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class UserMobileSessionMapper
{
  internal static LordaLin.Imms.Data.Entities.UserMobileSession Map(
    LordaLin.Imms.Client.UserMobileSession_DTO input,
    LordaLin.Imms.Data.Entities.UserMobileSession output, 
    IMapper mapper)
  {
    DataComponentMapper.Map(input, output, mapper);
    output.MobileApplicationId = input.MobileApplicationId;
    output.MobileDeviceToken = input.MobileDeviceToken;
    return output;
  }

  internal static LordaLin.Imms.Client.UserMobileSession_DTO Map(
    LordaLin.Imms.Data.Entities.UserMobileSession input,
    LordaLin.Imms.Client.UserMobileSession_DTO output, 
    IMapper mapper)
  {
    DataComponentMapper.Map(input, output, mapper);
    output.MobileApplicationId = input.MobileApplicationId;
    output.MobileDeviceToken = input.MobileDeviceToken;
    return output;
  }
} // class
