using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for WorkFormData data sent to and received from the cloud web API.
	/// </summary>
	public class WorkFormDataDouble_DTO:WorkFormDataValue_DTO
	{
		/// <summary>
		/// Numeric answer stored as a double.
		/// </summary>
		[JsonPropertyName("value")]
		public WorkFormValueDouble_DTO Value { get; set; }
		/// <summary>
		/// Distinguishes the double value from the long one.
		/// </summary>
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "f867fe194c483d5bd149bbaa3f4a2ea7";
	}
}
