/*
 * Deployment update that adds an asset history link and this type's default class code.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetUpdate_DTO : DeploymentUpdate_DTO
    {
        [JsonPropertyName("history")]
        public AssetHistory_DTO History { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "2e76a3eece6cf2f33b0c7dd988fcc4d4";
    }
}
