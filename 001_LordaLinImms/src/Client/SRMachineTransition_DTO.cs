/*
 * Specializes MachineTransition_DTO by overriding ClassCode with its own fixed string.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRMachineTransition_DTO : MachineTransition_DTO
    {
        #region Members

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "062e787106c120d7e0bf96260ae9c037";
        #endregion
    }
}
