/*
 * Asset state reason that changes only the default class code of its base.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetStateReason_DTO : StateReason_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "85c6c3a8429c6c893e912b0efc40c88c";
    }
}
