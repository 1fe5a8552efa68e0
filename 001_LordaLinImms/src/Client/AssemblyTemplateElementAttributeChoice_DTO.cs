/*
 * Ties an inherited choice-valued attribute value to the assembly template element that owns it,
 * serialized as "element", with this type's own classCode marker.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// -------- Attributes
    /// </summary>
    public class AssemblyTemplateElementAttributeChoice_DTO : EavChoiceValue_DTO
    {
        public AssemblyTemplateElementAttributeChoice_DTO() { }

		[JsonPropertyName("element")]
		public AssemblyTemplateElement_DTO Element  { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "ac2115126b307e6a01ec428b1b7fa02a";
    }
}
