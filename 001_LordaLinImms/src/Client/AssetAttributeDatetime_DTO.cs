/*
 * Links an inherited date-time attribute value to its owning asset under "asset", and replaces the
 * inherited classCode with its own marker.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// -------- Attributes
    /// </summary>
    public class AssetAttributeDatetime_DTO : EavDatetime_DTO
    {
		
		public AssetAttributeDatetime_DTO() { }
		
		[JsonPropertyName("asset")]
		public Asset_DTO Asset  { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "9b944a08b80572767e8af848ed67832e";
    }
}
