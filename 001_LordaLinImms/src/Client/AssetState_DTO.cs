/*
 * Asset state that differs from the entity state base only in its default class code.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetState_DTO : EntityState_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "e9c61fc023c1118919f56e753adc3460";
    }
}
