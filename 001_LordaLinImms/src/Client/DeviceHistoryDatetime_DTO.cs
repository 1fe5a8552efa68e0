/*
 * A datetime-valued EAV entry belonging to one device history snapshot through History.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceHistoryDatetime.
    /// </summary>
    public class DeviceHistoryDatetime_DTO : EavDatetime_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "9f5117776816135ffb61cfd763eddfae";
        /// <summary>
        /// Back-reference to the owning snapshot, which holds these entries in TimeFields.
        /// </summary>
        [JsonPropertyName("history")]
        public DeviceHistory_DTO History { get; set; }
    }
}
