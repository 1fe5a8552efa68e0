using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// A DTO passed to a web API controller.
	/// </summary>
	public class WorkFormAttribute_PDTO:Generic_PDTO
	{
		/// <summary>
		/// Attribute definition sent to the controller, together with its position.
		/// </summary>
		[JsonPropertyName("attribute")]
		public EavAttribute_PDTO Attribute { get; set; }
		[JsonPropertyName("order")]
		public int? Order { get; set; }
	}
}
