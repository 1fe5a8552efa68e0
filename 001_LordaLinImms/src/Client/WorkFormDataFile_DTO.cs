using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for WorkFormData data sent to and received from the cloud web API.
	/// </summary>
	public class WorkFormDataFile_DTO:WorkFormDataValue_DTO
	{
		/// <summary>
		/// File answer, referenced through its value object.
		/// </summary>
		[JsonPropertyName("value")]
		public WorkFormValueFile_DTO Value { get; set; }
		/// <summary>
		/// Code that marks this as the file-valued subtype.
		/// </summary>
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "9724dd7cbd5db8737b9db60c433e0eff";
	}
}
