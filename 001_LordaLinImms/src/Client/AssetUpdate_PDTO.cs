/*
 * Update projection that adds the related asset as an Asset_PDTO.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetUpdate_PDTO : EntityUpdate_PDTO
    {
        [JsonPropertyName("asset")]
        public Asset_PDTO Asset { get; set; }

    }
}
