/*
 * Extends the asset data object with one linked device and a collection of long values serialized
 * as "notPermittedAttributesWithValues". It also overrides ClassCode with its own marker.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class Asset_MDTO : Asset_DTO
    {
		
		public Asset_MDTO() { }
		
		[JsonPropertyName("device")]
		public Device_DTO Device  { get; set; }
		
		[JsonPropertyName("notPermittedAttributesWithValues")]
		public ICollection<long> NotPermittedAttributesWithValues  { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "b95c3027293ee43668cd573a8f865ca8";
    }
}
