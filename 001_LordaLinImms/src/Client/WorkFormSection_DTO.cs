/*
 * A node in the section tree of a WorkFormRevision_DTO. It holds attributes, an optional
 * condition, device-type links and print settings, and links to its parent and sub-sections. A
 * section's position among its siblings comes from OrderNum, because ICollection gives no index
 * order.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkFormSection_DTO : EntityWithId_DTO, IHasLastModified
    {
        [JsonPropertyName("attributes")]
        public ICollection<WorkFormAttribute_DTO> Attributes { get; set; }
        [JsonPropertyName("condition")]
        public WorkFormSectionCondition_DTO Condition { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        [JsonPropertyName("deviceTypes")]
        public ICollection<WorkFormSectionDeviceType_DTO> DeviceTypes { get; set; }
        [JsonPropertyName("lastModified")]
        public DateTime? LastModified { get; set; }
        /// <summary>
        /// Nullable, so an absent layout stays null rather than taking the enum's zero member.
        /// </summary>
        [JsonPropertyName("layout")]
        public SectionPrintLayoutType? Layout { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        /// <summary>
        /// A non-nullable int, so a missing key reads as 0; sort sections by this value, not by
        /// their position in the collection.
        /// </summary>
        [JsonPropertyName("orderNum")]
        public int OrderNum { get; set; }
        [JsonPropertyName("parentSection")]
        public WorkFormSection_DTO ParentSection { get; set; }
        [JsonPropertyName("printConfig")]
        public string PrintConfig { get; set; }
        [JsonPropertyName("revision")]
        public WorkFormRevision_DTO Revision { get; set; }
        /// <summary>
        /// ParentSection and SubSections describe the same tree from both ends, and nothing in this
        /// class keeps them in step.
        /// </summary>
        [JsonPropertyName("subSections")]
        public ICollection<WorkFormSection_DTO> SubSections { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "5e65b5fee451b4ca28bbe282d6613e78";
    }
}
