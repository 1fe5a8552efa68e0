/*
 * Job state for binding values of an asset model to devices, naming the asset model and its EAV
 * attributes.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DevicesAssetModelBoundValuesJob.
    /// </summary>
    public class DevicesAssetModelBoundValuesJob_DTO : JobState_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "bae6983c2f8ffb2b0a1fe2c84772b7cf";
        /// <summary>
        /// The EAV attributes come as one string, not as a list of objects.
        /// </summary>
        [JsonPropertyName("eavAttributes")]
        public string EavAttributes { get; set; }
        [JsonPropertyName("assetModel")]
        public AssetModel_DTO AssetModel { get; set; }
    }
}
