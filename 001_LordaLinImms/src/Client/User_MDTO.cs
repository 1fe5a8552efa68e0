using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for User data sent to and received from the cloud web API.
	/// </summary>
	public class User_MDTO:User_DTO
	{
		/// <summary>
		/// Permissions carried only by the mobile variant of a user.
		/// </summary>
		[JsonPropertyName("permissions")]
		public ICollection<Permission_MDTO> Permissions { get; set; }
		/// <summary>
		/// Overrides the base user code so the mobile shape stays distinguishable on the wire.
		/// </summary>
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "3419dcce1eec43e195cec33d0354d9de";
	}
}
