/*
 * Wraps a list of SR_PDTO items under the JSON key "cases".
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRList_PDTO
    {
        #region Members

        [JsonPropertyName("cases")]
        public IList<SR_PDTO> Cases { get; set; }

        #endregion
    }
}
