using LordaLin.Imms.Client;
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// SRAttributeFile_DTO: SR Attribute File.
    /// </summary>
    /// <generated />
    public class SRAttributeFile_DTO : EavFile_DTO
    {
        /// <summary>
        /// IHasClassCode.ClassCode:
        /// </summary>
        /// <generated />
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "41532e6fe6dd095023b376d52356ed0f";

        /// <summary>
        /// SRAttributeFile.sr: SR.
        /// Service request of the attribute.
        /// </summary>
        /// <generated />
        [JsonPropertyName("sr")]
        public SR_DTO Sr { get; set; }

        /// <summary>
        /// SRAttributeFile_DTO.SRAttributeFile_DTO().
        /// </summary>
        /// <generated />
        public SRAttributeFile_DTO()
        {
        }
    }
}
