/*
 * Extends JobState_DTO with a Create flag, the Drawing_DTO involved and one DrawingNameIds string.
 * Create is a non-nullable bool, so it reads false when the JSON omits it.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class DrawingDeviceCreateEditJob_DTO : JobState_DTO
{
    [JsonPropertyName("create")]
    public bool Create { get; set; }

    [JsonPropertyName("drawing")]
    public Drawing_DTO Drawing { get; set; }

    [JsonPropertyName("drawingNameIds")]
    public string DrawingNameIds { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "087bed5b24768d299b9d68d8c24a9857";
}
