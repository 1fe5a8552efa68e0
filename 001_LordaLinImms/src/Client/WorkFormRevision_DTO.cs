/*
 * Describes one numbered revision of a WorkForm_DTO: its flags, estimate, comment and the sections
 * it contains. The bool and int members are non-nullable, so a key missing from JSON reads as
 * false or 0.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkFormRevision_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("allowsBulkComplete")]
        public bool AllowsBulkComplete { get; set; }
        [JsonPropertyName("allowsFieldSRCreation")]
        public bool AllowsFieldSRCreation { get; set; }
        [JsonPropertyName("comment")]
        public string Comment { get; set; }
        [JsonPropertyName("estimate")]
        public int Estimate { get; set; }
        [JsonPropertyName("form")]
        public WorkForm_DTO Form { get; set; }
        [JsonPropertyName("requiresFormResult")]
        public bool RequiresFormResult { get; set; }
        /// <summary>
        /// A plain int, so an absent key gives 0, which cannot be told apart from a real revision
        /// numbered 0.
        /// </summary>
        [JsonPropertyName("revision")]
        public int Revision { get; set; }
        /// <summary>
        /// Data only: nothing in this class blocks changes to the revision when Sealed is true.
        /// </summary>
        [JsonPropertyName("sealed")]
        public bool Sealed { get; set; }
        [JsonPropertyName("sections")]
        public ICollection<WorkFormSection_DTO> Sections { get; set; }
        [JsonPropertyName("updated")]
        public DateTime? Updated { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "eee8c07e0668190b192c9dccf6980fed";
    }
}
