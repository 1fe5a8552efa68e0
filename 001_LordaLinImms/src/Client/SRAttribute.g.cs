using LordaLin.Imms.Client;
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// SRAttribute_DTO: SR Attribute.
    /// </summary>
    /// <generated />
    public class SRAttribute_DTO : EavAttribute_DTO
    {
        /// <summary>
        /// IHasClassCode.ClassCode:
        /// </summary>
        /// <generated />
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "869ab0188c2b0c5d58154cc9f45e0337";

        /// <summary>
        /// SRAttribute_DTO.SRAttribute_DTO().
        /// </summary>
        /// <generated />
        public SRAttribute_DTO()
        {
        }
    }
}
