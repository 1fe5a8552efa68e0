/*
 * List action for SR_MDTO results filtered by device ids, category ids and an optional status.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRForContractsAndDevicesGetList : EntityGetListAction<SR_MDTO>
    {
        #region Members

        /// <summary>
        /// ISet: System.Text.Json fills it as a HashSet, so repeated ids in the JSON array collapse
        /// to one.
        /// </summary>
        [JsonPropertyName("deviceIds")]
        public ISet<long> DeviceIds { get; set; }

        [JsonPropertyName("srCategoryIds")]
        public ISet<long> SrCategoryIds { get; set; }

        /// <summary>
        /// Nullable enum: null leaves the status unset.
        /// </summary>
        [JsonPropertyName("status")]
        public SRForContractsAndDevicesGetListSRStatus? Status { get; set; }

        #endregion
    }
}
