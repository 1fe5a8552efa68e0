using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for WorkForm Attribute data sent to and received from the cloud web API.
	/// </summary>
	public class WorkFormAttributeDefinition_DTO : EavAttribute_DTO
	{
		/// <summary>
		/// Every form placement that uses this attribute definition.
		/// </summary>
		[JsonPropertyName("associations")]
		public ICollection<WorkFormAttribute_DTO> Associations { get; set; }
		/// <summary>
		/// Used to determine where on the Asset the data should be written. If not set, data will be written on the WorkFormData.
		/// </summary>
		[JsonPropertyName("fieldPath")]
		public string FieldPath { get; set; }
		/// <summary>
		/// Fixed code identifying attribute definitions on the wire.
		/// </summary>
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "643fcd3581c841b904b4349e01ebac74";
	}
}
