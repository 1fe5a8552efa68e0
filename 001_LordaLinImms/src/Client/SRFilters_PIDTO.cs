/*
 * Adds SR filter criteria to the PublishPaging_PIDTO paging fields. Each criterion is nullable, so
 * an unset one serializes as null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRFilters_PIDTO : PublishPaging_PIDTO
    {
        #region Members

        /// <summary>
        /// Cases can be matched by external number, by id or by number, in three separate
        /// collections.
        /// </summary>
        [JsonPropertyName("caseExternalNumbers")]
        public ICollection<string> CaseExternalNumbers { get; set; }

        [JsonPropertyName("caseIds")]
        public ICollection<long> CaseIds { get; set; }

        [JsonPropertyName("caseNumbers")]
        public ICollection<string> CaseNumbers { get; set; }

        [JsonPropertyName("categoryIds")]
        public ICollection<long> CategoryIds { get; set; }

        [JsonPropertyName("categoryTypes")]
        public ICollection<string> CategoryTypes { get; set; }

        [JsonPropertyName("contractIds")]
        public ICollection<long> ContractIds { get; set; }

        /// <summary>
        /// CreatedAfter, ReportedAfter and UpdatedAfter are numeric lower bounds on three different
        /// timestamps, each null when unset.
        /// </summary>
        [JsonPropertyName("createdAfter")]
        public long? CreatedAfter { get; set; }

        /// <summary>
        /// Maps a custom field name to the values accepted for it, e.g. one name mapped to two
        /// strings.
        /// </summary>
        [JsonPropertyName("customFieldValuesByName")]
        public IDictionary<string, ICollection<string>> CustomFieldValuesByName { get; set; }

        [JsonPropertyName("reportedAfter")]
        public long? ReportedAfter { get; set; }

        [JsonPropertyName("updatedAfter")]
        public long? UpdatedAfter { get; set; }

        #endregion
    }
}
