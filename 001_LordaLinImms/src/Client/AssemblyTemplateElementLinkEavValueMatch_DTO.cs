using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
	/// A condition that must be met when building an assembly. If the condition fails, the builder ignores the template element (e.g. the building block will not become part of the over-all object tree).
	/// </summary>
    public class AssemblyTemplateElementLinkEavValueMatch_DTO : EntityWithId_DTO
    {
		
		public AssemblyTemplateElementLinkEavValueMatch_DTO() { }
		
		/// <summary>
		/// The attribute whose value has to match.
		/// </summary>
		[JsonPropertyName("attribute")]
		public EavAttribute_DTO Attribute  { get; set; }

				/// <summary>
				/// Points back to the element, which lists this entry in its LinkAttributeMatch.
				/// </summary>
				[JsonPropertyName("templateElement")]
		public AssemblyTemplateElement_DTO TemplateElement  { get; set; }

				/// <summary>
				/// Device type that this match applies to.
				/// </summary>
				[JsonPropertyName("type")]
		public DeviceType_DTO Type  { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "e4ee6f75e336c46ffbdce1d7f4b1ed25";
    }
}
