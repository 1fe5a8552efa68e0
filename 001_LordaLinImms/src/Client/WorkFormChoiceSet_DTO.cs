using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for WorkFormChoiceSet data sent to and received from the cloud web API.
	/// </summary>
	public class WorkFormChoiceSet_DTO:ChoiceSet_DTO
	{
		/// <summary>
		/// Only the class code differs from the base choice set, letting the service tell work form
		/// sets apart.
		/// </summary>
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "3618eeea3986d7b361a08c65d366d30e";
	}
}
