/*
 * List/mobile form of Permission. It adds a global flag and a collection of contracts, and its own
 * class code makes a reply read as this type rather than as Permission_DTO.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of Permission (list/mobile form).
    /// </summary>
    public class Permission_MDTO : Permission_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "1a91b546c80c4592ac627aa433580b72";
        [JsonPropertyName("global")]
        public bool Global { get; set; }
        [JsonPropertyName("contracts")]
        public ICollection<Contract_DTO> Contracts { get; set; }
    }
}
