/*
 * Attaches an inherited date-time attribute value to its owning assembly template element, and
 * overrides ClassCode with this type's own fixed marker string.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// -------- Attributes
    /// </summary>
    public class AssemblyTemplateElementAttributeDatetime_DTO : EavDatetime_DTO
    {
		
		public AssemblyTemplateElementAttributeDatetime_DTO() { }
		
		[JsonPropertyName("element")]
		public AssemblyTemplateElement_DTO Element  { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "72a492a58b84fa850009fc67a948fe97";
    }
}
