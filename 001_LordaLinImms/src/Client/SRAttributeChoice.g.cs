using LordaLin.Imms.Client;
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// SRAttributeChoice_DTO: SR Attribute Choice.
    /// </summary>
    /// <generated />
    public class SRAttributeChoice_DTO : EavChoiceValue_DTO
    {
        /// <summary>
        /// IHasClassCode.ClassCode:
        /// </summary>
        /// <generated />
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "feb811e469c1a64c886e81bf0e92cc3b";

        /// <summary>
        /// SRAttributeChoice.sr: SR.
        /// SR for the choice value.
        /// </summary>
        /// <generated />
        [JsonPropertyName("sr")]
        public SR_DTO Sr { get; set; }

        /// <summary>
        /// SRAttributeChoice_DTO.SRAttributeChoice_DTO().
        /// </summary>
        /// <generated />
        public SRAttributeChoice_DTO()
        {
        }
    }
}
