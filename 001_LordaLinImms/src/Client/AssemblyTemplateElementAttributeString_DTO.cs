/*
 * Attaches an inherited string attribute value to its owning assembly template element, and
 * overrides ClassCode with this type's own fixed marker string.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// -------- Attributes
    /// </summary>
    public class AssemblyTemplateElementAttributeString_DTO : EavString_DTO
    {
		
		public AssemblyTemplateElementAttributeString_DTO() { }
		
		[JsonPropertyName("element")]
		public AssemblyTemplateElement_DTO Element  { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "1b4906d65371fb6c6a2338525788ebdf";
    }
}
