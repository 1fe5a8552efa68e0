using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of MachineTransition.
    /// </summary>
    public class MachineTransition_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "48b40abf30e15e192b4b7cb2ed23be3d";
    }
}
