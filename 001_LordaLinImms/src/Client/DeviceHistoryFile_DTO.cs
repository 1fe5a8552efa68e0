/*
 * A file-valued EAV entry belonging to one device history snapshot through History.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceHistoryFile.
    /// </summary>
    public class DeviceHistoryFile_DTO : EavFile_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "be3e1b1e5f456e21d1032fd45af1f0d9";
        /// <summary>
        /// Back-reference to the owning snapshot, which holds these entries in FileFields.
        /// </summary>
        [JsonPropertyName("history")]
        public DeviceHistory_DTO History { get; set; }
    }
}
