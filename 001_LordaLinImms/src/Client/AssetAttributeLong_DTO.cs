/*
 * Links an inherited long attribute value to its owning asset under "asset", and replaces the
 * inherited classCode with its own marker.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// -------- Attributes
    /// </summary>
    public class AssetAttributeLong_DTO : EavLong_DTO
    {
		
		public AssetAttributeLong_DTO() { }
		
		[JsonPropertyName("asset")]
		public Asset_DTO Asset  { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "2f361bf40a8000e7c22661ae0b72a769";
    }
}
