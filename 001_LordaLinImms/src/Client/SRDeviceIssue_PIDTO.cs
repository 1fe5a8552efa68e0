/*
 * Input payload describing a device issue by ids instead of nested DTOs. The nullable ids and
 * times stay null when omitted, and Disabled reads false when omitted.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRDeviceIssue_PIDTO
    {
        #region Members

        [JsonPropertyName("causeId")]
        public long? CauseId { get; set; }

        [JsonPropertyName("deviceId")]
        public long? DeviceId { get; set; }

        /// <summary>
        /// Non-nullable bool, so omitting disabled in the JSON yields false rather than null.
        /// </summary>
        [JsonPropertyName("disabled")]
        public bool Disabled { get; set; }

        /// <summary>
        /// Several issue ids can be attached to the one device entry.
        /// </summary>
        [JsonPropertyName("issueIds")]
        public ICollection<long> IssueIds { get; set; }

        [JsonPropertyName("occurredTime")]
        public long? OccurredTime { get; set; }

        [JsonPropertyName("resolutionId")]
        public long? ResolutionId { get; set; }

        [JsonPropertyName("resolveBeforeId")]
        public long? ResolveBeforeId { get; set; }

        /// <summary>
        /// Paired with OccurredTime; both are numeric and nullable.
        /// </summary>
        [JsonPropertyName("restoredTime")]
        public long? RestoredTime { get; set; }

        #endregion
    }
}
