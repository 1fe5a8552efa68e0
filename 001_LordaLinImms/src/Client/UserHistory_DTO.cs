/*
 * Records a user's state as a history entry on top of the person history. It keeps a link back to
 * the user and to whoever created the record.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for UserHistory data sent to and received from the cloud web API.
	/// </summary>
	public class UserHistory_DTO:PersonHistory_DTO
	{
		[JsonPropertyName("authenticationProvider")]
		public AuthenticationProvider_DTO AuthenticationProvider { get; set; }
		[JsonPropertyName("created")]
		public DateTime? Created { get; set; }
		[JsonPropertyName("createdBy")]
		public User_DTO CreatedBy { get; set; }
		[JsonPropertyName("name")]
		public string Name { get; set; }
		/// <summary>
		/// Nullable timestamp, so an omitted value stays null rather than becoming a default date.
		/// </summary>
		[JsonPropertyName("rulesAccepted")]
		public DateTime? RulesAccepted { get; set; }
		/// <summary>
		/// Nullable, so an omitted status can be told apart from any enum value.
		/// </summary>
		[JsonPropertyName("status")]
		public UserStatus? Status { get; set; }
		[JsonPropertyName("user")]
		public User_DTO User { get; set; }
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "a7fc8d305323d9c67a372db9be3cbed9";
	}
}
