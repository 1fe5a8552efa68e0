/*
 * Links an inherited double attribute value to its owning asset under "asset", and replaces the
 * inherited classCode with its own marker.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// -------- Attributes
    /// </summary>
    public class AssetAttributeDouble_DTO : EavDouble_DTO
    {
		
		public AssetAttributeDouble_DTO() { }
		
		[JsonPropertyName("asset")]
		public Asset_DTO Asset  { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "e2f36a0f48e36b78fc3899b8124dd5f4";
    }
}
