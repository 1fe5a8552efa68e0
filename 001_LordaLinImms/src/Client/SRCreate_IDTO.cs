/*
 * Input payload for creating an SR that refers to related records by ids, emails, names or paths
 * instead of nested DTOs. It has no base class and no classCode. Nullable ids and times stay null
 * when the JSON omits them.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRCreate_IDTO
    {
        #region Members

        /// <summary>
        /// Assignees can be given by email, by id, or both, in the two separate collections here.
        /// </summary>
        [JsonPropertyName("assigneeEmails")]
        public ICollection<string> AssigneeEmails { get; set; }

        [JsonPropertyName("assigneeIds")]
        public ICollection<long> AssigneeIds { get; set; }

        /// <summary>
        /// Category and Priority are plain strings here, not ids or DTOs.
        /// </summary>
        [JsonPropertyName("category")]
        public string Category { get; set; }

        [JsonPropertyName("contractId")]
        public long? ContractId { get; set; }

        /// <summary>
        /// One string value per custom field name; fields that take several values go in
        /// MultiCustomFields.
        /// </summary>
        [JsonPropertyName("customFields")]
        public IDictionary<string, string> CustomFields { get; set; }

        [JsonPropertyName("deviceIds")]
        public IList<long> DeviceIds { get; set; }

        /// <summary>
        /// Issues can be named by id or by path, in separate lists.
        /// </summary>
        [JsonPropertyName("issueIds")]
        public IList<long> IssueIds { get; set; }

        [JsonPropertyName("issuePaths")]
        public IList<string> IssuePaths { get; set; }

        [JsonPropertyName("locationId")]
        public long? LocationId { get; set; }

        /// <summary>
        /// Maps a custom field name to several values, e.g. one name to two strings.
        /// </summary>
        [JsonPropertyName("multiCustomFields")]
        public IDictionary<string, ICollection<string>> MultiCustomFields { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// Numeric time value, null when omitted.
        /// </summary>
        [JsonPropertyName("occurredTime")]
        public long? OccurredTime { get; set; }

        [JsonPropertyName("priority")]
        public string Priority { get; set; }

        #endregion
    }
}
