/*
 * Extends the logical state DTO with a nullable type and a fixed default for the overridden class
 * code.
 */
using System.Text.Json.Serialization;


namespace LordaLin.Imms.Client
{
    public class WTLogicalState_DTO : LogicalState_DTO
    {
        /// <summary>
        /// Nullable, so it stays null when the JSON omits it.
        /// </summary>
        [JsonPropertyName("type")]
        public WTLogicalStateType? Type { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "b60958127c2d3fdba65ba0731f60fece";
    }

}
