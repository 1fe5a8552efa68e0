/*
 * Carries a WT assignee as JSON, adding a uuid and the assigned WT, as an object and as an id, to
 * Assignee_DTO.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of WTAssignee.
    /// </summary>
    public class WTAssignee_DTO : Assignee_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "306561a492d8968ea4630e116c56ab93";
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
        [JsonPropertyName("wt")]
        public WT_DTO Wt { get; set; }
        /// <summary>
        /// Nullable, so a missing wtId reads as null rather than 0.
        /// </summary>
        [JsonPropertyName("wtId")]
        public long? WtId { get; set; }
    }
}
