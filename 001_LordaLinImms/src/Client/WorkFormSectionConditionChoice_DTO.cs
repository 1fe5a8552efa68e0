/*
 * Links one AttributeChoice_DTO to the WorkFormSectionCondition_DTO whose Choices collection holds
 * these links.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkFormSectionConditionChoice_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("choice")]
        public AttributeChoice_DTO Choice { get; set; }
        [JsonPropertyName("condition")]
        public WorkFormSectionCondition_DTO Condition { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "42e1cf99fb94ab6a812b7458a93c4fcc";
    }
}
