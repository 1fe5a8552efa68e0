/*
 * Maps users between the client DTO and the data entity, with two further overloads for User_MDTO.
 * PersonMapper fills the shared person fields. Then account, login, password-reset and audit
 * values are copied, and related users, the provider, roles and owned parts go through the
 * IMapper. The MDTO overloads cast to User_DTO to reuse the plain overloads, and add permissions
 * only toward the entity.
 */
namespace LordaLin.Imms.Data.Mappers;

using System.Linq;

internal static class UserMapper
{
  internal static LordaLin.Imms.Data.Entities.User Map(
    LordaLin.Imms.Client.User_DTO input,
    LordaLin.Imms.Data.Entities.User output, 
    IMapper mapper)
  {
    PersonMapper.Map(input, output, mapper);
    output.AuthenticationProvider = mapper.Map<LordaLin.Imms.Data.Entities.AuthenticationProvider>(input.AuthenticationProvider);
    output.Created = input.Created;
    output.CreatedBy = mapper.Map<LordaLin.Imms.Data.Entities.User>(input.CreatedBy);
    // Geolocation, mobile session and organization structure pass the entity's current instance as
    // the target. This lets the IMapper fill an existing object instead of building a new one.
    output.CurrentGeolocation = mapper.Map(input.CurrentGeolocation, output.CurrentGeolocation);
    output.DefaultViewId = input.DefaultViewId;
    output.IdpUserId = input.IdpUserId;
    output.LastLogin = input.LastLogin;
    output.LoginAttempts = input.LoginAttempts;
    output.MobileSession = mapper.Map(input.MobileSession, output.MobileSession);
    output.Name = input.Name;
    output.OrganizationStructure = mapper.Map(input.OrganizationStructure, output.OrganizationStructure);
    output.PasswordModified = input.PasswordModified;
    output.PasswordResetAttempts = input.PasswordResetAttempts;
    output.PasswordResetCreated = input.PasswordResetCreated;
    output.RegistrationNotes = input.RegistrationNotes;
    output.ReleaseNotesAcknowledged = input.ReleaseNotesAcknowledged;
    output.RequestedBy = mapper.Map<LordaLin.Imms.Data.Entities.User>(input.RequestedBy);
    // A null Roles on the DTO sets the entity's Roles to null rather than clearing the set.
    output.Roles = input.Roles?.Map<LordaLin.Imms.Data.Entities.UserRole>(mapper).ToObservableHashSet();
    output.RulesAccepted = input.RulesAccepted;
    output.ServiceUser = input.ServiceUser;
    output.Status = input.Status;
    output.StatusChanged = input.StatusChanged;
    output.Updated = input.Updated;
    output.UpdatedBy = mapper.Map<LordaLin.Imms.Data.Entities.User>(input.UpdatedBy);
    output.Uuid = input.Uuid;
    return output;
  }

  internal static LordaLin.Imms.Client.User_DTO Map(
    LordaLin.Imms.Data.Entities.User input,
    LordaLin.Imms.Client.User_DTO output, 
    IMapper mapper)
  {
    PersonMapper.Map(input, output, mapper);
    output.AuthenticationProvider = mapper.Map<LordaLin.Imms.Client.AuthenticationProvider_DTO>(input.AuthenticationProvider);
    output.Created = input.Created;
    output.CreatedBy = mapper.Map<LordaLin.Imms.Client.User_DTO>(input.CreatedBy);
    // Toward the client, the owned parts use the one-argument Map<T> and are not given the DTO's
    // current values.
    output.CurrentGeolocation = mapper.Map<LordaLin.Imms.Client.CurrentGeolocation_DTO>(input.CurrentGeolocation);
    output.DefaultViewId = input.DefaultViewId;
    output.IdpUserId = input.IdpUserId;
    output.LastLogin = input.LastLogin;
    output.LoginAttempts = input.LoginAttempts;
    output.MobileSession = mapper.Map<LordaLin.Imms.Client.UserMobileSession_DTO>(input.MobileSession);
    output.Name = input.Name;
    output.OrganizationStructure = mapper.Map<LordaLin.Imms.Client.OrganizationStructure_DTO>(input.OrganizationStructure);
    output.PasswordModified = input.PasswordModified;
    output.PasswordResetAttempts = input.PasswordResetAttempts;
    output.PasswordResetCreated = input.PasswordResetCreated;
    output.RegistrationNotes = input.RegistrationNotes;
    output.ReleaseNotesAcknowledged = input.ReleaseNotesAcknowledged;
    output.RequestedBy = mapper.Map<LordaLin.Imms.Client.User_DTO>(input.RequestedBy);
    output.Roles = input.Roles?.Map<LordaLin.Imms.Client.UserRole_DTO>(mapper).ToArray();
    output.RulesAccepted = input.RulesAccepted;
    output.ServiceUser = input.ServiceUser;
    output.Status = input.Status;
    output.StatusChanged = input.StatusChanged;
    output.Updated = input.Updated;
    output.UpdatedBy = mapper.Map<LordaLin.Imms.Client.User_DTO>(input.UpdatedBy);
    output.Uuid = input.Uuid;
    return output;
  }

  internal static LordaLin.Imms.Data.Entities.User Map(
    LordaLin.Imms.Client.User_MDTO input,
    LordaLin.Imms.Data.Entities.User output, 
    IMapper mapper)
  {
    // The cast selects the User_DTO overload, so every shared field is copied before permissions.
    // Without the cast, overload resolution would pick this same method, and it would call itself
    // without end.
    Map((LordaLin.Imms.Client.User_DTO)input, output, mapper);
    // Permissions come only from the MDTO. A null list leaves the entity's Permissions null.
    output.Permissions = input.Permissions?.Map<LordaLin.Imms.Data.Entities.UserPermission>(mapper).ToObservableHashSet();
    return output;
  }

  internal static LordaLin.Imms.Client.User_MDTO Map(
    LordaLin.Imms.Data.Entities.User input,
    LordaLin.Imms.Client.User_MDTO output, 
    IMapper mapper)
  {
    // The cast again routes to the User_DTO overload. This method fills the MDTO with the shared
    // fields only and never sets its Permissions.
    Map(input, (LordaLin.Imms.Client.User_DTO)output, mapper);
    return output;
  }
} // class
