/*
 * Adds the SR task rule to the deleted-task record inherited from DeletedImmsTask_DTO, and sets
 * its own class code default.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class DeletedDeviceTask_DTO : DeletedImmsTask_DTO
{
    [JsonPropertyName("srTaskRule")]
    public SRTaskRule_DTO SrTaskRule { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "bceccd46b2056e257dfec4e5640ebf25";
}
