using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for User data sent to and received from the cloud web API.
	/// </summary>
	public class User_DTO:Person_DTO,IHasPerson,INamed,IUserInfo,IHasId
	{
		/// <summary>
		/// Provider the user signs in through; paired with the identity provider's own user id
		/// below.
		/// </summary>
		[JsonPropertyName("authenticationProvider")]
		public AuthenticationProvider_DTO AuthenticationProvider { get; set; }
		[JsonPropertyName("created")]
		public DateTime? Created { get; set; }
		/// <summary>
		/// CreatedBy, UpdatedBy and RequestedBy nest further users, so a full graph can recurse
		/// when serialized.
		/// </summary>
		[JsonPropertyName("createdBy")]
		public User_DTO CreatedBy { get; set; }
		[JsonPropertyName("currentGeolocation")]
		public CurrentGeolocation_DTO CurrentGeolocation { get; set; }
		[JsonPropertyName("defaultViewId")]
		public string DefaultViewId { get; set; }
		/// <summary>
		/// The user's id at the external identity provider, kept apart from the service's own ids.
		/// </summary>
		[JsonPropertyName("idpUserId")]
		public string IdpUserId { get; set; }
		[JsonPropertyName("lastLogin")]
		public DateTime? LastLogin { get; set; }
		/// <summary>
		/// Sets/gets the number of login attempts since the last successful login attempt.
		/// </summary>
		[JsonPropertyName("loginAttempts")]
		public int LoginAttempts { get; set; }
		/// <summary>
		/// Push details for the user's mobile device; null when none is registered.
		/// </summary>
		[JsonPropertyName("mobileSession")]
		public UserMobileSession_DTO MobileSession { get; set; }
		[JsonPropertyName("name")]
		public string Name { get; set; }
		[JsonPropertyName("organizationStructure")]
		public OrganizationStructure_DTO OrganizationStructure { get; set; }
		[JsonPropertyName("passwordModified")]
		public DateTime? PasswordModified { get; set; }
		/// <summary>
		/// Sets/gets the number of attempts to reset the password associated to the current target token.
		/// </summary>
		[JsonPropertyName("passwordResetAttempts")]
		public int PasswordResetAttempts { get; set; }
		[JsonPropertyName("passwordResetCreated")]
		public DateTime? PasswordResetCreated { get; set; }
		[JsonPropertyName("registrationNotes")]
		public string RegistrationNotes { get; set; }
		/// <summary>
		/// Sets/gets the last released notes that the user has read and acknowledged.
		/// </summary>
		[JsonPropertyName("releaseNotesAcknowledged")]
		public string ReleaseNotesAcknowledged { get; set; }
		[JsonPropertyName("requestedBy")]
		public User_DTO RequestedBy { get; set; }
		/// <summary>
		/// Role assignments, each of which may be scoped to a container; null and empty both mean
		/// no roles are carried.
		/// </summary>
		[JsonPropertyName("roles")]
		public ICollection<UserRole_DTO> Roles { get; set; }
		[JsonPropertyName("rulesAccepted")]
		public DateTime? RulesAccepted { get; set; }
		/// <summary>
		/// Flags whether the user is a service user or not.
		/// </summary>
		[JsonPropertyName("serviceUser")]
		public bool ServiceUser { get; set; }
		/// <summary>
		/// Nullable so a partial payload can leave the status unspecified instead of sending a
		/// default.
		/// </summary>
		[JsonPropertyName("status")]
		public UserStatus? Status { get; set; }
		[JsonPropertyName("statusChanged")]
		public DateTime? StatusChanged { get; set; }
		[JsonPropertyName("updated")]
		public DateTime? Updated { get; set; }
		[JsonPropertyName("updatedBy")]
		public User_DTO UpdatedBy { get; set; }
		/// <summary>
		/// Textual unique id, separate from the numeric id of the base type.
		/// </summary>
		[JsonPropertyName("uuid")]
		public String Uuid { get; set; }
		[JsonPropertyName("webUIType")]
		public WebUIType? WebUIType { get; set; }
		/// <summary>
		/// A fixed class code overridden in User_MDTO, so a subclass instance reports its own code.
		/// </summary>
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "9e05fc55c5c28db62b7ec868d21e2a36";
	}
}
