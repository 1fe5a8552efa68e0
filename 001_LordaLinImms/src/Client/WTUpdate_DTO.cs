/*
 * Entity update DTO that adds a geolocation, serialized under the key geolocation, and a fixed
 * class code default.
 */
using System.Text.Json.Serialization;


namespace LordaLin.Imms.Client
{
    public class WTUpdate_DTO : ImmsEntityUpdate_DTO
    {
        [JsonPropertyName("geolocation")]
        public Geolocation_DTO Geolocation{ get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "b2911214831fbcad75e28ce2d911941e";
    }

}
