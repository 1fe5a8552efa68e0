/*
 * Carries the data for an SR built from a deficiency record: target category, contract and
 * priority ids, the deficiency text and date, several GUID strings, the device UUID, issue ids and
 * the tester's identity.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRForPowerDBDeficiency_MDTO
    {
        #region Members

        /// <summary>
        /// CategoryId, ContractId and PriorityId are non-nullable longs, so they read 0 when the
        /// JSON omits them.
        /// </summary>
        [JsonPropertyName("categoryId")]
        public long CategoryId { get; set; }

        [JsonPropertyName("contractId")]
        public long ContractId { get; set; }

        [JsonPropertyName("deficiency")]
        public string Deficiency { get; set; }

        /// <summary>
        /// Nullable DateTime, which System.Text.Json reads and writes in ISO 8601 form.
        /// </summary>
        [JsonPropertyName("deficiencyDate")]
        public DateTime? DeficiencyDate { get; set; }

        /// <summary>
        /// GUIDs and the device UUID are kept as strings and are not parsed or validated here.
        /// </summary>
        [JsonPropertyName("deficiencyGuid")]
        public string DeficiencyGuid { get; set; }

        [JsonPropertyName("deviceUuid")]
        public string DeviceUuid { get; set; }

        [JsonPropertyName("formGuid")]
        public string FormGuid { get; set; }

        /// <summary>
        /// Issue ids as an ordered list.
        /// </summary>
        [JsonPropertyName("issues")]
        public IList<long> Issues { get; set; }

        [JsonPropertyName("powerDBResultGuid")]
        public string PowerDBResultGuid { get; set; }

        [JsonPropertyName("priorityId")]
        public long PriorityId { get; set; }

        /// <summary>
        /// The tester is given by email, full name and user name as three plain strings, not as a
        /// user id.
        /// </summary>
        [JsonPropertyName("testerEmail")]
        public string TesterEmail { get; set; }

        [JsonPropertyName("testerFullName")]
        public string TesterFullName { get; set; }

        [JsonPropertyName("testerUserName")]
        public string TesterUserName { get; set; }

        #endregion
    }
}
