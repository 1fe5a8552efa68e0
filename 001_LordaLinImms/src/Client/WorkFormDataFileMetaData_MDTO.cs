using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// Value object used for uploading a Work Form Data File.
	/// </summary>
	public class WorkFormDataFileMetaData_MDTO:FileMetaData_DTO
	{
		/// <summary>
		/// Record the uploaded file is attached to; zero if never set.
		/// </summary>
		[JsonPropertyName("workFormDataId")]
		public long WorkFormDataId { get; set; }
		/// <summary>
		/// Fixed code sent with the upload metadata.
		/// </summary>
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "277f9723e3f546128170pkqds67f727";
	}
}
