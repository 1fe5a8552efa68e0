/*
 * A long-valued EAV entry belonging to one device history snapshot through History.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceHistoryLong.
    /// </summary>
    public class DeviceHistoryLong_DTO : EavLong_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "f7627e399f158d43e60ea93d5a678be2";
        /// <summary>
        /// Back-reference to the owning snapshot, which holds these entries in LongFields.
        /// </summary>
        [JsonPropertyName("history")]
        public DeviceHistory_DTO History { get; set; }
    }
}
