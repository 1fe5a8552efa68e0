/*
 * Extends Thumbnail_DTO with an EavFile_DTO reference under "thumbnailFor"; EavFile_DTO lists
 * these back in Thumbnails.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public class EavFileThumbnail_DTO : Thumbnail_DTO
{
    [JsonPropertyName("thumbnailFor")]
    public EavFile_DTO? ThumbnailFor { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "c94cb9850ff269be42d64eeea0339f5b";
}
