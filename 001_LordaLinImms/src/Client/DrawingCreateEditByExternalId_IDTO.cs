/*
 * Adds an external id, external name and publishing type to the shared drawing create/edit fields;
 * all three are plain strings that stay null until set.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class DrawingCreateEditByExternalId_IDTO : DrawingCreateEditBase_IDTO
{
    [JsonPropertyName("externalId")]
    public string ExternalId { get; set; }

    [JsonPropertyName("externalName")]
    public string ExternalName { get; set; }

    [JsonPropertyName("publishingType")]
    public string PublishingType { get; set; }
}
