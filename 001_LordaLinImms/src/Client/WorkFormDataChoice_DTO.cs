using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for WorkFormData data sent to and received from the cloud web API.
	/// </summary>
	public class WorkFormDataChoice_DTO:WorkFormDataValue_DTO
	{
		/// <summary>
		/// Chosen option for a choice-type field.
		/// </summary>
		[JsonPropertyName("value")]
		public WorkFormValueChoice_DTO Value { get; set; }
		/// <summary>
		/// Each typed value DTO has its own code so the reader can pick the right subtype.
		/// </summary>
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "92093172786afba07218c50dcf26e2ca";
	}
}
