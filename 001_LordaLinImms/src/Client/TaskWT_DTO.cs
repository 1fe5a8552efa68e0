using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for Task WT data sent to and received from the cloud web API.
	/// </summary>
	public class TaskWT_DTO:EntityWithId_DTO
	{
		/// <summary>
		/// Position of this WT within the task's list; the field is not nullable, so an unset value
		/// serializes as zero.
		/// </summary>
		[JsonPropertyName("orderNum")]
		public int OrderNum { get; set; }
		[JsonPropertyName("task")]
		public ImmsTask_DTO Task { get; set; }
		[JsonPropertyName("wt")]
		public WT_DTO Wt { get; set; }
		/// <summary>
		/// A fixed class code the receiver compares against, so it must stay unique among the DTOs.
		/// </summary>
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "ed8aa69acb3809278fac3cf2447ecc45";
	}
}
