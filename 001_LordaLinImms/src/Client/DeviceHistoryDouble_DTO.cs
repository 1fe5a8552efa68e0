/*
 * A double-valued EAV entry belonging to one device history snapshot through History.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceHistoryDouble.
    /// </summary>
    public class DeviceHistoryDouble_DTO : EavDouble_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "1f03ec5a3bbbb45f3ac5d95ff4431091";
        /// <summary>
        /// Back-reference to the owning snapshot, which holds these entries in DoubleFields.
        /// </summary>
        [JsonPropertyName("history")]
        public DeviceHistory_DTO History { get; set; }
    }
}
