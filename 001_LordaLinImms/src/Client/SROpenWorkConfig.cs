/*
 * Open-work settings for SRs added to AbstractOpenWorkConfig: a set of reference object names plus
 * four bool flags.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SROpenWorkConfig : AbstractOpenWorkConfig
    {
        #region Members

        /// <summary>
        /// ISet: repeated names in the JSON collapse to one entry.
        /// </summary>
        [JsonPropertyName("associatedReferenceObjects")]
        public ISet<string> AssociatedReferenceObjects { get; set; }

        /// <summary>
        /// The four flags are non-nullable, so each reads false when the JSON omits it.
        /// </summary>
        [JsonPropertyName("loadNew")]
        public bool LoadNew { get; set; }

        [JsonPropertyName("loadRelated")]
        public bool LoadRelated { get; set; }

        [JsonPropertyName("useRecurrenceSchedulingWindow")]
        public bool UseRecurrenceSchedulingWindow { get; set; }

        [JsonPropertyName("useSchedulingWindow")]
        public bool UseSchedulingWindow { get; set; }

        #endregion
    }
}
