/*
 * Places an attribute in a work form. It adds a binding key, its own choices, an order, the
 * section it belongs to, and a pass condition given as a value range.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for WorkFormAttribute data sent to and received from the cloud web API.
	/// </summary>
	public class WorkFormAttribute_DTO : EavAssociation_DTO
	{
		[JsonPropertyName("bindingKey")]
		public string BindingKey { get; set; }
        [JsonPropertyName("choices")]
        public ICollection<AttributeChoice_DTO> Choices { get; set; }
		[JsonPropertyName("order")]
		public int? Order { get; set; }
		/// <summary>
		/// Uses the same shape as attribute limits: choices, string min and max, and a regex with
		/// its message.
		/// </summary>
		[JsonPropertyName("passCondition")]
		public ValueRange_DTO PassCondition { get; set; }
		[JsonPropertyName("section")]
		public WorkFormSection_DTO Section { get; set; }
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "8fd6f37544068351d3ac987a3a675474";
	}
}
