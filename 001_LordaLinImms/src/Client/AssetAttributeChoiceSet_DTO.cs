/*
 * Changes the inherited choice set only by overriding ClassCode, so its JSON carries a distinct
 * fixed marker.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// -------- Attributes
    /// </summary>
    public class AssetAttributeChoiceSet_DTO : ChoiceSet_DTO
    {
		
		public AssetAttributeChoiceSet_DTO() { }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "847d32833896cccdca5e6e26d49a1b8b";
    }
}
