/*
 * Links an inherited string attribute value to its owning asset under "asset", and replaces the
 * inherited classCode with its own marker.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// -------- Attributes
    /// </summary>
    public class AssetAttributeString_DTO : EavString_DTO
    {
		
		public AssetAttributeString_DTO() { }
		
		[JsonPropertyName("asset")]
		public Asset_DTO Asset  { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "165e443e3149dbdf6620425ee90aae7e";
    }
}
