using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for UserRole data sent to and received from the cloud web API.
	/// </summary>
	public class UserRole_DTO:EntityWithId_DTO
	{
		/// <summary>
		/// Scope of the role assignment; null leaves it unscoped.
		/// </summary>
		[JsonPropertyName("containerId")]
		public long? ContainerId { get; set; }
		[JsonPropertyName("role")]
		public Role_DTO Role { get; set; }
		[JsonPropertyName("user")]
		public User_DTO User { get; set; }
		/// <summary>
		/// Fixed code identifying this payload as a user-role link.
		/// </summary>
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "f10b772ff93f579e1ed345face58dfee";
	}
}
