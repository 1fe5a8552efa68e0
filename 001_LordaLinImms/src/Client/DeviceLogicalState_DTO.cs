/*
 * A logical state for devices, adding only its own class code to LogicalState_DTO.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceLogicalState.
    /// </summary>
    public class DeviceLogicalState_DTO : LogicalState_DTO
    {
        /// <summary>
        /// Overrides the inherited default with this type's literal.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "ef9c4be167cf75721425b649257548e2";
    }
}
