using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for WorkFormData data sent to and received from the cloud web API.
	/// </summary>
	public class WorkFormDataDatetime_DTO:WorkFormDataValue_DTO
	{
		/// <summary>
		/// Date-time answer wrapped in its own value object.
		/// </summary>
		[JsonPropertyName("value")]
		public WorkFormValueDatetime_DTO Value { get; set; }
		/// <summary>
		/// Distinguishes the date-time value from its sibling subtypes.
		/// </summary>
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "78f46a12c0a34eecd19bf55f0787ea1a";
	}
}
