/*
 * Adds the PM rule to the deleted-task record inherited from DeletedImmsTask_DTO, and sets its own
 * class code default.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class DeletedPMTask_DTO : DeletedImmsTask_DTO
{
    [JsonPropertyName("pmRule")]
    public PMRule_DTO PmRule { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "86cb771b85e7ed2420c2bab11834f8fc";
}
