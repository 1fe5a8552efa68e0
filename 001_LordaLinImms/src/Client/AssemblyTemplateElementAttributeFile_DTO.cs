using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
	/// A file associates an attachment (file, media blob, etc) with an <code>imms.server.attributable.entity.Attributable</code>
	/// </summary>
    public class AssemblyTemplateElementAttributeFile_DTO : EavFile_DTO
    {
		/// <summary>
		/// File attribute value that belongs to a template element.
		/// </summary>
		public AssemblyTemplateElementAttributeFile_DTO() { }
		
		/// <summary>
		/// Owning element, which mirrors this entry in the element's FileFields. Together the two
		/// references form a cycle in the object graph.
		/// </summary>
		[JsonPropertyName("element")]
		public AssemblyTemplateElement_DTO Element  { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "e0568ee343c0044e3fc48d19fdb3c251";
    }
}
