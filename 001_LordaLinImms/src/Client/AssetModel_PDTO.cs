/*
 * Lighter asset model shape that adds only a manufacturer and a type, each as a Generic_PDTO, to
 * the described base.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetModel_PDTO : GenericDescribed_PDTO
    {
        [JsonPropertyName("manufacturer")]
        public Generic_PDTO Manufacturer { get; set; }

        [JsonPropertyName("type")]
        public Generic_PDTO Type { get; set; }

    }
}
