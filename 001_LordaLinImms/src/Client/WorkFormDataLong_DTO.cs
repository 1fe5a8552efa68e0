using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for WorkFormData data sent to and received from the cloud web API.
	/// </summary>
	public class WorkFormDataLong_DTO:WorkFormDataValue_DTO
	{
		/// <summary>
		/// Whole-number answer stored as a long.
		/// </summary>
		[JsonPropertyName("value")]
		public WorkFormValueLong_DTO Value { get; set; }
		/// <summary>
		/// Code that marks this as the long-valued subtype.
		/// </summary>
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "98c4e1c9ceaef781d9b963b4850eb566";
	}
}
