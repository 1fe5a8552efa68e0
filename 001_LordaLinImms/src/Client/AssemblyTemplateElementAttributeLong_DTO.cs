/*
 * Attaches an inherited long attribute value to its owning assembly template element, and
 * overrides ClassCode with this type's own fixed marker string.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// -------- Attributes
    /// </summary>
    public class AssemblyTemplateElementAttributeLong_DTO : EavLong_DTO
    {
		
		public AssemblyTemplateElementAttributeLong_DTO() { }
		
		[JsonPropertyName("element")]
		public AssemblyTemplateElement_DTO Element  { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "cc5bf81b08ccccffb592253e628a6af4";
    }
}
