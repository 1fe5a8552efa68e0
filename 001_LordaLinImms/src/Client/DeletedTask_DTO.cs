/*
 * Extends the deleted-entity record with the work form and task template of the removed task. It
 * sits at the base of the deleted-task classes in this namespace.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class DeletedTask_DTO : DeletedEntity_DTO
{
    [JsonPropertyName("form")]
    public WorkForm_DTO Form { get; set; }

    [JsonPropertyName("taskTemplate")]
    public TaskTemplate_DTO TaskTemplate { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "3cdcf1c19faabddb33a2a325c5b600ca";
}
