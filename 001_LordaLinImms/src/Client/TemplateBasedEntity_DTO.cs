using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// Base DTO for entities that are *always* populated from a template.
	/// </summary>
	public class TemplateBasedEntity_DTO:EntityWithId_DTO,ITemplateBased
	{
		/// <summary>
		/// Null means no template is linked, even though the type is meant to be filled from one.
		/// </summary>
		[JsonPropertyName("templateId")]
		public long? TemplateId { get; set; }
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "bb971bf518aa9e99737a55a2c9757aed";
	}
}
