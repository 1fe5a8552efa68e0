using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for WorkFormData data sent to and received from the cloud web API.
	/// </summary>
	public class WorkFormDataString_DTO:WorkFormDataValue_DTO
	{
		/// <summary>
		/// Free-text answer wrapped in its value object.
		/// </summary>
		[JsonPropertyName("value")]
		public WorkFormValueString_DTO Value { get; set; }
		/// <summary>
		/// Code that marks this as the string-valued subtype.
		/// </summary>
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "6f8989531d6d95298f9953d402145de4";
	}
}
