/*
 * Identifies one piece of work form data for mobile use by its own id, the data id and type, and a
 * reference-only flag.
 */
using System.Collections.Concurrent;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class WorkFormDataConfig_MDTO:IModelId,IClassCode,IHasId
	{
		[JsonPropertyName("id")]
		public long Id { get; set; }
		/// <summary>
		/// Defaults to false when omitted.
		/// </summary>
		[JsonPropertyName("referenceOnly")]
		public bool ReferenceOnly { get; set; }
		[JsonPropertyName("workFormDataId")]
		public long WorkFormDataId { get; set; }
		[JsonPropertyName("workFormDataType")]
		public WorkFormDataType? WorkFormDataType { get; set; }
		[JsonPropertyName("classCode")]
		public virtual string ClassCode { get; set; } = "8b5f3dad9522127bf44c407e8003dabd";
	}
}
