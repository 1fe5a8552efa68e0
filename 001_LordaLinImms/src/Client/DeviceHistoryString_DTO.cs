/*
 * A string-valued EAV entry belonging to one device history snapshot through History.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceHistoryString.
    /// </summary>
    public class DeviceHistoryString_DTO : EavString_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "4311812b92ea9ebb37b4e943e45fd648";
        /// <summary>
        /// Back-reference to the owning snapshot, which holds these entries in StringFields.
        /// </summary>
        [JsonPropertyName("history")]
        public DeviceHistory_DTO History { get; set; }
    }
}
