/*
 * Attaches an inherited double attribute value to its owning assembly template element, and
 * overrides ClassCode with this type's own fixed marker string.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// -------- Attributes
    /// </summary>
    public class AssemblyTemplateElementAttributeDouble_DTO : EavDouble_DTO
    {
		
		public AssemblyTemplateElementAttributeDouble_DTO() { }
		
		[JsonPropertyName("element")]
		public AssemblyTemplateElement_DTO Element  { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "f5bde9341fee9870b9c37d80be8409ce";
    }
}
