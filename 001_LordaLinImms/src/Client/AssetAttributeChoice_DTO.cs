/*
 * Links an inherited choice-valued attribute value to the asset it belongs to, serialized as
 * "asset", with its own classCode marker replacing the inherited one.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// -------- Attributes
    /// </summary>
    public class AssetAttributeChoice_DTO : EavChoiceValue_DTO
    {
		
		public AssetAttributeChoice_DTO() { }
		
		[JsonPropertyName("asset")]
		public Asset_DTO Asset  { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "2dc6e2f5760ab386b394fd73c7b8ea6f";
    }
}
