/*
 * Paging query for asset updates. It narrows results by lists of asset, contract, update and
 * target status ids, by start and end date windows, and by a transitions-only flag.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetUpdateFieldFilters_PIDTO : PublishPaging_PIDTO
    {
        [JsonPropertyName("assetIds")]
        public System.Collections.Generic.ICollection<long> AssetIds { get; set; }

        [JsonPropertyName("contractIds")]
        public System.Collections.Generic.ICollection<long> ContractIds { get; set; }

        /// <summary>
        /// The date bounds are long values rather than DateTime; null leaves a bound unset in the
        /// request object.
        /// </summary>
        [JsonPropertyName("endDateAfter")]
        public long? EndDateAfter { get; set; }

        [JsonPropertyName("endDateBefore")]
        public long? EndDateBefore { get; set; }

        [JsonPropertyName("startDateAfter")]
        public long? StartDateAfter { get; set; }

        [JsonPropertyName("startDateBefore")]
        public long? StartDateBefore { get; set; }

        [JsonPropertyName("targetStatusIds")]
        public System.Collections.Generic.ICollection<long> TargetStatusIds { get; set; }

        /// <summary>
        /// This is a plain bool, so it is false unless a caller sets it.
        /// </summary>
        [JsonPropertyName("transitionsOnly")]
        public bool TransitionsOnly { get; set; }

        [JsonPropertyName("updateIds")]
        public System.Collections.Generic.ICollection<long> UpdateIds { get; set; }

    }
}
