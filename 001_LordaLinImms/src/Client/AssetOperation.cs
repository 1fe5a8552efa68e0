/*
 * Bundles the parts of one asset action: the asset, an attribute edit, a state transition and an
 * optional date. It has no class code, and AssetUninstallation extends it.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetOperation
    {
        [JsonPropertyName("asset")]
        public Asset_DTO Asset { get; set; }

        [JsonPropertyName("assetEav")]
        public AssetEdit AssetEav { get; set; }

        [JsonPropertyName("assetTransition")]
        public AssetMachineTransition_DTO AssetTransition { get; set; }

        [JsonPropertyName("date")]
        public System.DateTime? Date { get; set; }
    }
}
