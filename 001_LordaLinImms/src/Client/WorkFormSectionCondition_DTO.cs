/*
 * A condition on a WorkFormSection_DTO that names a WorkFormAttribute_DTO and the choices it
 * refers to, each wrapped in a WorkFormSectionConditionChoice_DTO. Section and
 * WorkFormSection_DTO.Condition reference each other.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkFormSectionCondition_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("attribute")]
        public WorkFormAttribute_DTO Attribute { get; set; }
        [JsonPropertyName("choices")]
        public ICollection<WorkFormSectionConditionChoice_DTO> Choices { get; set; }
        [JsonPropertyName("section")]
        public WorkFormSection_DTO Section { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "c7b879bf2532008f98cb2718f1295e1b";
    }
}
