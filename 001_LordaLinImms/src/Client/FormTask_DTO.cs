/*
 * A Task_DTO subtype whose only member is its own default classCode.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public class FormTask_DTO : Task_DTO
{
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "665f0fa1192b2732fb93fafd26c5d984";
}
