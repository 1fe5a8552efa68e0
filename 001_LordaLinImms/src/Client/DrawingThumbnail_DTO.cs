/*
 * Thumbnail_DTO subtype that points back through ThumbnailFor to its Drawing_DTO and has its own
 * classCode default.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class DrawingThumbnail_DTO : Thumbnail_DTO
{
    [JsonPropertyName("thumbnailFor")]
    public Drawing_DTO ThumbnailFor { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "a78562685047a08abdd1d4f1455a82af";
}
