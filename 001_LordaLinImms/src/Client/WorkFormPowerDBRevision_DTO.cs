/*
 * Adds a PowerDbGuid string to WorkFormRevision_DTO and replaces the inherited ClassCode default
 * with its own.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkFormPowerDBRevision_DTO : WorkFormRevision_DTO
    {
        [JsonPropertyName("powerDbGuid")]
        public string PowerDbGuid { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "557e63aea8e8259a409e838c4418024e";
    }
}
