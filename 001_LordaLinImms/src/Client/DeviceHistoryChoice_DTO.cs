/*
 * A choice-valued EAV entry belonging to one device history snapshot through History.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceHistoryChoice.
    /// </summary>
    public class DeviceHistoryChoice_DTO : EavChoiceValue_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "7b76ee81b64feb6d22bb460cf6e0a2fc";
        /// <summary>
        /// Back-reference to the owning snapshot, which holds these entries in its ChoiceFields
        /// list.
        /// </summary>
        [JsonPropertyName("history")]
        public DeviceHistory_DTO History { get; set; }
    }
}
