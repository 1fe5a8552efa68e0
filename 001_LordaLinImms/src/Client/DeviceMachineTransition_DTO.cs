/*
 * A state machine transition for devices, adding only its own class code to MachineTransition_DTO.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceMachineTransition.
    /// </summary>
    public class DeviceMachineTransition_DTO : MachineTransition_DTO
    {
        /// <summary>
        /// Overrides the inherited default with this type's literal.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "dca2d4dc3db583e9b62e87e4940dd6d9";
    }
}
