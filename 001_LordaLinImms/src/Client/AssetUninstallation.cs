/*
 * Asset operation that also carries a condition code and a location alongside the inherited asset,
 * edit, transition and date.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetUninstallation : AssetOperation
    {
        [JsonPropertyName("conditionCode")]
        public AssetConditionCode_DTO ConditionCode { get; set; }

        [JsonPropertyName("location")]
        public Location_DTO Location { get; set; }
    }
}
